/*
 * Checks that MessageData turns a raw message byte array into typed fields. The header gives the
 * message type and POS number, and each message type selects a field layout that fills names,
 * codes, values and flags, or leaves them null. Each test builds the bytes with the Wire builder
 * in the order the layout reads them, constructs MessageData once and asserts the resulting
 * fields. The last test covers inputs the parser must reject with an exception.
 */
using System;
using System.Linq;
using Libs;
using Xunit;

namespace Libs.Tests
{
    public class MessageDataTests
    {
        [Fact]
        public void SoldItemSwapsProductIdAndNameAndReadsTheHeader()
        {
            // The fields follow the sell-item layout: an int code, quantity and value floats, two
            // texts and a trailing int. The assertions show the first text lands in productId and
            // the second in name.
            byte[] msg = new Wire(GCMsgType.GCMsgTypeSellItem, 7).Int(3).Float(2f).Float(4.5f)
                .Text("789", 31).Text("Arroz", 256).Int(9).ToArray();

            MessageData md = new MessageData(msg);

            Assert.Equal(GCMsgType.GCMsgTypeSellItem, md.msgType);
            Assert.Equal(7, md.posNo);
            Assert.Equal(MacroEventTypes.TicketOrDocumentOperation, md.macroType);
            Assert.Equal(DetailTypes.SellItem, md.detailType);
            Assert.Equal(3, md.code);
            Assert.Equal(2f, md.quant);
            Assert.Equal(4.5f, md.value);
            Assert.Equal("789", md.productId);
            Assert.Equal("Arroz", md.name);
            // This layout has no description, so desc comes back as an empty string rather than
            // null, and isUnit stays null.
            Assert.Equal("", md.desc);
            Assert.Null(md.isUnit);
        }

        [Fact]
        public void SellItemExReadsFlagsAndTheOptionalThirdOne()
        {
            // One shared prefix serves both messages. Code -1 and quantity 0 come back as null
            // below, so these values count as not given.
            Wire item = new Wire(GCMsgType.GCMsgTypeSellItemEx, 1).Int(-1).Float(0f).Float(1f).Text("1", 31).Text("Leite", 256);
            MessageData twoFlags = new MessageData(item.Bytes((byte)'Y', (byte)'N').ToArray());
            // threeFlags is built from the same builder after twoFlags. The test expects a third
            // flag to be read into mustIgnore, which the two-flag message leaves null.
            MessageData threeFlags = new MessageData(item.Bytes((byte)'Y').ToArray());

            Assert.Null(twoFlags.code);
            Assert.Null(twoFlags.quant);
            // 'Y' reads as true and 'N' as false.
            Assert.True(twoFlags.isUnit);
            Assert.False(twoFlags.isScanned);
            Assert.Null(twoFlags.mustIgnore);
            Assert.True(threeFlags.mustIgnore);
            Assert.Equal(DetailTypes.SellItemEx, threeFlags.detailType);
        }

        [Fact]
        public void PaymentAndWithdrawReadNameDescriptionAndValue()
        {
            MessageData pay = new MessageData(new Wire(GCMsgType.GCMsgTypePayment, 2).Int(5).Text("Dinheiro", 31)
                .Text("troco", 256).Float(10.25f).ToArray());
            MessageData withdraw = new MessageData(new Wire(GCMsgType.GCMsgTypeWithdraw, 2).Int(1).Text("Cofre", 31)
                .Text("", 256).Float(50f).ToArray());
            // A name of a single space counts as no name, and a zero value comes back as null
            // rather than 0.
            MessageData noName = new MessageData(new Wire(GCMsgType.GCMsgTypeWithdraw, 2).Int(1).Text(" ", 31)
                .Text("", 256).Float(0f).ToArray());

            Assert.Equal(DetailTypes.Payment, pay.detailType);
            Assert.Equal("Dinheiro", pay.name);
            Assert.Equal("troco", pay.desc);
            Assert.Equal(10.25f, pay.value);
            // Withdraw names get the "Sangria - " prefix, so a name of "Cofre" becomes "Sangria -
            // Cofre", and with no name only "Sangria" remains. The macro type is GenericOperation,
            // not a ticket operation.
            Assert.Equal("Sangria - Cofre", withdraw.name);
            Assert.Equal(MacroEventTypes.GenericOperation, withdraw.macroType);
            Assert.Equal("Sangria", noName.name);
            Assert.Null(noName.value);
        }

        [Fact]
        public void PersonSkipsItsIntegerAndReadsNameAndCode()
        {
            // The leading int 99 is skipped, so code stays null. The person code comes from the
            // second text and keeps its leading zeros in strCode.
            MessageData md = new MessageData(new Wire(GCMsgType.GCMsgTypePerson, 4).Int(99).Text("Maria", 27)
                .Text("0042", 30).ToArray());

            Assert.Equal(DetailTypes.Operator, md.detailType);
            Assert.Equal(MacroEventTypes.Person, md.macroType);
            Assert.Null(md.code);
            Assert.Equal("Maria", md.name);
            Assert.Equal("0042", md.strCode);
        }

        [Fact]
        public void CashDrawerOpensOnCodeOneAndClosesOtherwise()
        {
            // Code 1 opens the drawer with extra 1. Any other code, here -1, closes it with extra
            // 0 and leaves code null.
            MessageData open = new MessageData(new Wire(GCMsgType.GCMsgTypeCash, 1).Int(1).ToArray());
            MessageData close = new MessageData(new Wire(GCMsgType.GCMsgTypeCash, 1).Int(-1).ToArray());

            Assert.Equal("Abertura de Gaveta", open.name);
            Assert.Equal(1, open.extra);
            Assert.Equal("Fechamento de Gaveta", close.name);
            Assert.Equal(0, close.extra);
            Assert.Null(close.code);
        }

        [Fact]
        public void ItemDifferenceAndNullifyAndTransferItemLayouts()
        {
            // Diff layout: int, absolute difference, percent difference, one byte, then the reason
            // text. A zero percent comes back as null.
            MessageData diff = new MessageData(new Wire(GCMsgType.GCMsgTypeItemDiffEx, 1).Int(2).Float(1.5f).Float(0f)
                .Bytes(0).Text("preco errado", 256).ToArray());
            MessageData nullify = new MessageData(new Wire(GCMsgType.GCMsgTypeNulifyTicket, 1).Int(12).Int(34).ToArray());
            // The 86400 given to Long is read as seconds from the Unix epoch in UTC, so
            // genericDate falls exactly one day after the epoch.
            MessageData transfer = new MessageData(new Wire(GCMsgType.GCMsgTypeTransferItem, 1).Int(8).Text("T-77", 27)
                .Text("Caixa", 31).Text("", 256).Int(3).Double(2.5).Long(86400).ToArray());

            Assert.Equal(DetailTypes.DiffItemEx, diff.detailType);
            Assert.Equal(1.5f, diff.diffAbs);
            Assert.Null(diff.diffPerc);
            Assert.Equal("preco errado", diff.strReason);
            Assert.Equal(12, nullify.code);
            Assert.Equal(34, nullify.extra);
            Assert.Equal(8, transfer.code);
            Assert.Equal("T-77", transfer.productId);
            Assert.Equal("Caixa", transfer.name);
            Assert.Equal(3, transfer.extra);
            Assert.Equal(2.5, transfer.quantityDouble);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), transfer.genericDate);
        }

        [Fact]
        public void TruncatedOrZeroFieldsThrow()
        {
            byte[] full = new Wire(GCMsgType.GCMsgTypePayment, 2).Int(5).Text("Dinheiro", 31).Text("x", 256).Float(1f).ToArray();

            // Assert.Throws requires the exact type, so each rejection must be a plain Exception.
            // The three cases are a payment message cut short by two bytes, a nullify message
            // whose second int is zero, and a hand-made three-byte cash message too short to hold
            // its int code.
            Assert.Throws<Exception>(() => new MessageData(full.Take(full.Length - 2).ToArray()));
            Assert.Throws<Exception>(() => new MessageData(new Wire(GCMsgType.GCMsgTypeNulifyTicket, 1).Int(1).Int(0).ToArray()));
            Assert.Throws<Exception>(() => new MessageData(new byte[] { (byte)GCMsgType.GCMsgTypeCash, 1, 0 }));
        }
    }
}
