/*
 * Turns a point-of-sale message into one flat record of event type, position number and payload
 * fields, either from explicit values or from raw bytes. The byte constructor resets every field
 * through Initialize. ParseMessageInfo then reads a fixed header (a type byte, a four-byte
 * position number, one status byte and eight time bytes), maps the type to a macro and detail
 * event type, and hands off to ProcessSpecificMessage, which runs the field parsers in the order
 * each message type lays them out. All parsers share messageBytes: each reads at offset zero and
 * then replaces the array with what follows, so call order is wire order. Many fields are reused
 * across message types, so what name, desc, productId or extra hold depends on msgType.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Libs
{
    public class MessageData
    {
        /// <summary>
        /// Filled by FindMacroEventTypeAndDetailType during byte parsing, or taken as given by the
        /// value constructor; message types with no case in that switch leave both at NullValue.
        /// </summary>
        public MacroEventTypes macroType;
        public DetailTypes detailType;

        // Fields used by specific messages. We need to keep a variable for each information, but with so many messages we
        // reuse the fields if senseable.
        public GCMsgType msgType;
        /// <summary>
        /// The payload members below must stay properties. ParseFloatValue, ParseDouble, ParseDate
        /// and ParseDescriptionOrReason set them through GetProperty with a name string, so
        /// renaming one breaks those calls at run time, not at compile time.
        /// </summary>
        public int posNo { get; set; }
        public DateTime time { get; set; }
        /// <summary>
        /// Null when the wire value is -1 (see ParseCode) or when the message type carries no
        /// leading code, as with the ignoreCode layouts.
        /// </summary>
        public int? code { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        /// <summary>
        /// For sell items and product queries this receives the 31-byte field, while name receives
        /// the 256-byte description; for transfer items it receives the 27-byte name that follows
        /// the code.
        /// </summary>
        public string productId { get; set; }
        /// <summary>
        /// A wire value of exactly 0 is stored as null by ParseFloatValue, and ParseQuant applies
        /// the same rule to quant.
        /// </summary>
        public float? value { get; set; }
        public float? quant { get; set; }
        /// <summary>
        /// Holds the nonzero integer from ParseExtraId for nullify-ticket and transfer-item
        /// messages, or, for cash messages, 1 when code is 1 and 0 otherwise.
        /// </summary>
        public int? extra { get; set; }
        public float? diffAbs { get; set; }
        public float? diffPerc { get; set; }
        public string strCode { get; set; }
        public string strReason { get; set; }
        /// <summary>
        /// Set only for SellItemEx messages, each true when its byte is 0x59; mustIgnore stays null
        /// when its trailing byte is absent.
        /// </summary>
        public bool? isUnit { get; set; }
        public bool? isScanned { get; set; }
        public bool? mustIgnore { get; set; }
        /// <summary>
        /// Read as a raw eight-byte double with no zero-to-null mapping, unlike the float members.
        /// </summary>
        public double? quantityDouble { get; set; }
        /// <summary>
        /// Seconds since the Unix epoch, turned into a UTC DateTime by ParseDate; set for
        /// open-transfer and transfer-item messages.
        /// </summary>
        public DateTime? genericDate { get; set; }
        /// <summary>
        /// A public field rather than a property, so the GetProperty lookups in the parsers cannot
        /// target it; in this class it is only ever set to an empty string.
        /// </summary>
        public string diffMessage;

        /// <summary>
        /// Fixed wire widths of the NUL-padded text fields. When such a field is read, its whole
        /// width is consumed even if the text is shorter.
        /// </summary>
        private const int PERSON_CODE_BYTES_SIZE = 30;
        private const int NAME_BYTES_SIZE = 31;
        private const int DESCRIPTION_BYTES_SIZE = 256;

        /// <summary>
        /// Unparsed remainder of the message. Every parser reads from index 0 and then replaces
        /// this array with the bytes after what it read, so after construction it holds whatever
        /// the type's parsers did not consume.
        /// </summary>
        private byte[] messageBytes { get; set; }

        /*
         * It is constructed using the first 13 bytes, which are the same in all messages received.
         * There is another construct that receive some of these params, in some cases.
         */
        #region CONSTRUCTORS

        public MessageData(int _posNo, DateTime _time, MacroEventTypes _macroType, DetailTypes _detailType,
          int? _code = null, string _strCode = null, int? _extra = null, string _name = "", string _productId = "", string _desc = "",
          float? _value = null, float? _quant = null, float? _diffAbs = null, float? _diffPerc = null, string _reason = null,
          bool? _unit = null, bool? _scanned = null, bool? _mustIgnore = null, double? _quantityDouble = null, DateTime? _genericDate = null)
        {
            try
            {
                var culture = CultureInfo.InvariantCulture;
                // From 13 bytes.
                // Always size 4 bytes.
                posNo = _posNo;

                // Always size 8 bytes.
                time = _time;

                // Always size 4 bytes.
                code = _code;

                // Unlike the byte parser, strings passed here are neither cut to a fixed width nor
                // trimmed of NUL padding.
                name = _name;

                // From 256 bytes
                desc = _desc;

                // Always size 4 bytes.
                value = _value;

                // From GCMsgTypeSellItem - 4 bytes
                quant = _quant;

                #region Auxiliar properties.

                // The event types are stored as given and are not derived from a message type
                // here; msgType is left at its default.
                macroType = _macroType;
                detailType = _detailType;
                extra = _extra;
                diffAbs = _diffAbs;
                diffPerc = _diffPerc;
                productId = _productId;
                strCode = _strCode;
                strReason = _reason;
                isUnit = _unit;
                isScanned = _scanned;
                mustIgnore = _mustIgnore;
                // diffMessage has no parameter and always starts empty.
                diffMessage = "";
                quantityDouble = _quantityDouble;
                genericDate = _genericDate;

                #endregion
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Parses a complete message in one step. Initialize must run first because ParseName and
        /// ParsePersonCode leave their fields untouched when too few bytes remain, and Initialize
        /// supplies the defaults for that case. A null array fails with a NullReferenceException in
        /// ParseMessageInfo, before its wrapping try block.
        /// </summary>
        public MessageData(byte[] _messageBytes)
        {
            try
            {
                // The caller's array is only read: the first Skip(...).ToArray() in
                // ParseMessageInfo replaces this reference with a new array, so the parse never
                // writes into the original.
                messageBytes = _messageBytes;
                Initialize();
                ParseMessageInfo();
            }
            catch { throw; }
        }

        /// <summary>
        /// Leaves every member at its CLR default (posNo 0, strings and nullables null) rather than
        /// the values Initialize sets.
        /// </summary>
        public MessageData() { }
        #endregion

        #region PARSERS
        /// <summary>
        /// Resets all fields to their empty state.
        /// </summary>
        public void Initialize()
        {
            // Public, so it can also clear a reused instance, but it leaves msgType and
            // messageBytes as they are. posNo -1 and DateTime.MinValue serve as the empty values;
            // byte parsing later overwrites posNo but never time.
            posNo = -1;
            time = DateTime.MinValue;

            macroType = MacroEventTypes.NullValue;
            detailType = DetailTypes.NullValue;

            code = null;
            strCode = null;

            extra = null;
            // name, productId and desc reset to empty strings rather than null, so a field that
            // was never read shows as empty text; strCode and strReason reset to null.
            name = String.Empty;

            productId = String.Empty;
            desc = String.Empty;

            value = null;
            quant = null;

            diffAbs = null;
            diffPerc = null;
            strReason = null;

            isUnit = null;
            isScanned = null;
            mustIgnore = null;
            diffMessage = "";

            quantityDouble = null;
            genericDate = null;


        }

        /// <summary>
        /// Gross parser. This method only parses the first 13 bytes of all Messages, sent by the PDV.
        /// </summary>
        private void ParseMessageInfo()
        {
            // step records which header field is being read, so the wrapped exception names the
            // point of failure.
            string step = string.Empty;
            // Captured before any bytes are consumed, so the error text reports the full original
            // length.
            int messageSize = messageBytes.Length;

            try
            {
                step = "MsgType";
                // The first byte is cast straight to GCMsgType. A byte with no matching enum
                // member still casts, maps to NullValue events and matches no parsing case.
                msgType = (GCMsgType)messageBytes[0];
                messageBytes = messageBytes.Skip(1).ToArray();

                step = "PosNo";
                // BitConverter uses the host's byte order, so on a little-endian host the bytes 01
                // 00 00 00 give posNo 1; fewer than 4 bytes makes it throw, and the error is
                // wrapped below.
                posNo = BitConverter.ToInt32(messageBytes, 0);
                messageBytes = messageBytes.Skip(4).ToArray();

                step = "Online (not used)";
                byte online = messageBytes[0];
                messageBytes = messageBytes.Skip(1).ToArray();

                step = "Message sending time (not used)";
                // Skip does not throw on a short array, so a header cut off here leaves an empty
                // remainder and any failure shows up in a later parser. These eight bytes are
                // dropped, so time keeps the DateTime.MinValue set by Initialize.
                messageBytes = messageBytes.Skip(8).ToArray();

                step = "DetailType and MacroEventType";
                // By this point 1 + 4 + 1 + 8 = 14 bytes have been removed from the front of the
                // array.
                detailType = FindMacroEventTypeAndDetailType(out macroType);
            }
            catch (Exception ex)
            {
                // Enum.GetName returns null for an undefined type byte, which concatenates as
                // empty text; if reading the type byte itself failed, msgType still holds its
                // default.
                throw new Exception("Error parsing basic info from message. Information: [ " + step + " ]" +
                                    "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                    "MessageBytes_Size: [ " + messageSize + " ] - " +
                                    "Error Message:" + ex.Message);
            }

            // Called outside the try, so body-parsing exceptions keep their own messages instead
            // of being wrapped as header errors.
            ProcessSpecificMessage();
        }

        /// <summary>
        /// Find the macro and detail event type according to the message type received.
        /// </summary>
        /// <param name="evtType">Macro event type, as output param.</param>
        /// <returns>Detail event type by return.</returns>
        private DetailTypes FindMacroEventTypeAndDetailType(out MacroEventTypes evtType)
        {
            // Pure mapping from msgType: the detail type is returned and the macro type goes out
            // through the parameter. Any type without a case, such as GCMsgTypeGenericError,
            // leaves both at NullValue, the same result GCMsgTypePdvAlive gets explicitly.
            DetailTypes dt = DetailTypes.NullValue;
            evtType = MacroEventTypes.NullValue;
            switch (msgType)
            {
                // Hello, OpenPdv and ClosePdv set only a macro type; PdvAlive sets neither.
                case GCMsgType.GCMsgTypeHello:
                    evtType = MacroEventTypes.Hello;
                    dt = DetailTypes.NullValue;
                    break;

                case GCMsgType.GCMsgTypePdvAlive:
                    evtType = MacroEventTypes.NullValue;
                    dt = DetailTypes.NullValue;
                    break;

                case GCMsgType.GCMsgTypeOpenPdv:
                    evtType = MacroEventTypes.PosOpen;
                    dt = DetailTypes.NullValue;
                    break;

                case GCMsgType.GCMsgTypeClosePdv:
                    evtType = MacroEventTypes.PosClose;
                    dt = DetailTypes.NullValue;
                    break;

                case GCMsgType.GCMsgTypePerson:
                    evtType = MacroEventTypes.Person;
                    dt = DetailTypes.Operator;
                    break;

                // Deposit, withdraw and generic operation share the Generic detail type;
                // ProcessSpecificMessage tells deposit and withdraw apart by the prefix it puts on
                // name.
                case GCMsgType.GCMsgTypeDeposit:
                    evtType = MacroEventTypes.GenericOperation;
                    dt = DetailTypes.Generic;
                    break;

                case GCMsgType.GCMsgTypeWithdraw:
                    evtType = MacroEventTypes.GenericOperation;
                    dt = DetailTypes.Generic;
                    break;

                case GCMsgType.GCMsgTypeOperation:
                    evtType = MacroEventTypes.GenericOperation;
                    dt = DetailTypes.Generic;
                    break;

                case GCMsgType.GCMsgTypeCash:
                    evtType = MacroEventTypes.GenericOperation;
                    dt = DetailTypes.Cash;
                    break;

                case GCMsgType.GCMsgTypeOpenTicket:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.OpenTicket;
                    break;

                case GCMsgType.GCMsgTypeOpenDoc:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.OpenDocument;
                    break;

                case GCMsgType.GCMsgTypeCloseDoc:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.CloseDocumentOrTicket;
                    break;

                case GCMsgType.GCMsgTypeCancelTicket:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.CanceledTicket;
                    break;

                case GCMsgType.GCMsgTypeCustomer:
                    evtType = MacroEventTypes.Person;
                    dt = DetailTypes.Customer;
                    break;

                case GCMsgType.GCMsgTypeTicketDiff:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.DiffTicket;
                    break;

                case GCMsgType.GCMsgTypeSellItem:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.SellItem;
                    break;

                case GCMsgType.GCMsgTypeDetail:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.Detail;
                    break;

                case GCMsgType.GCMsgTypeQueryProduct:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.QueryProduct;
                    break;

                case GCMsgType.GCMsgTypeCancellingItem:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.CancellingItem;
                    break;

                case GCMsgType.GCMsgTypeCancelItem:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.CancelItem;
                    break;

                case GCMsgType.GCMsgTypeCancelItemDesc:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.CancelItemDesc;
                    break;

                // The three item-difference variants are the only ones under DiffOperation; ticket
                // differences fall under TicketOrDocumentOperation.
                case GCMsgType.GCMsgTypeItemDiff:
                    evtType = MacroEventTypes.DiffOperation;
                    dt = DetailTypes.DiffItem;
                    break;

                case GCMsgType.GCMsgTypeItemDiffDesc:
                    evtType = MacroEventTypes.DiffOperation;
                    dt = DetailTypes.DiffItemDesc;
                    break;

                case GCMsgType.GCMsgTypeItemDiffEx:
                    evtType = MacroEventTypes.DiffOperation;
                    dt = DetailTypes.DiffItemEx;
                    break;

                case GCMsgType.GCMsgTypePayment:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.Payment;
                    break;

                case GCMsgType.GCMsgTypeCancelPayment:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.CancelPayment;
                    break;

                case GCMsgType.GCMsgTypeSellItemEx:
                    evtType = MacroEventTypes.TicketOrDocumentOperation;
                    dt = DetailTypes.SellItemEx;
                    break;

                case GCMsgType.GCMsgTypeSupervisor:
                    evtType = MacroEventTypes.Person;
                    dt = DetailTypes.Supervisor;
                    break;

                case GCMsgType.GCMsgTypeDemagnetize:
                    evtType = MacroEventTypes.GenericOperation;
                    dt = DetailTypes.Demagnetize;
                    break;
                case GCMsgType.GCMsgTypeNulifyTicket:
                    evtType = MacroEventTypes.NullifyTicketOperation;
                    dt = DetailTypes.NullifyTicket;
                    break;
                // All transfer messages, including transfer items and their cancellation, map to
                // TransferOperation and differ only in detail type.
                case GCMsgType.GCMsgTypeOpenTransfer:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.OpenTransfer;
                    break;
                case GCMsgType.GCMsgTypeInterruptTransfer:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.InterruptTransfer;
                    break;
                case GCMsgType.GCMsgTypeResumeTransfer:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.ResumeTransfer;
                    break;
                case GCMsgType.GCMsgTypeCancelTransfer:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.CancelTransfer;
                    break;
                case GCMsgType.GCMsgTypeCloseTransfer:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.CloseTransfer;
                    break;
                case GCMsgType.GCMsgTypeNotifyTransferType:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.NotifyTransferType;
                    break;
                case GCMsgType.GCMsgTypeNotifyClerk:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.NotifyClerk;
                    break;
                case GCMsgType.GCMsgTypeNotifySupplier:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.NotifySupplier;
                    break;
                case GCMsgType.GCMsgTypeNotifyTransport:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.NotifyTransport;
                    break;
                case GCMsgType.GCMsgTypeRegisterCounting:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.RegisterCounting;
                    break;
                case GCMsgType.GCMsgTypeTransferItem:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.TransferItem;
                    break;
                case GCMsgType.GCMsgTypeCancelTransferItem:
                    evtType = MacroEventTypes.TransferOperation;
                    dt = DetailTypes.CancelTransferItem;
                    break;
            }

            return dt;
        }

        /// <summary>
        /// This method parses Code Integer parameter of the message.
        /// </summary>
        private void ParseCode()
        {
            int messageSize = messageBytes.Length;
            try
            {
                Int32 codigo = BitConverter.ToInt32(messageBytes, 0);
                // Only -1 is read as no code and stored as null; any other value, 0 included, is
                // kept. For example, the bytes FF FF FF FF read as -1 and give null.
                if (codigo == -1)
                    code = null;
                else
                    code = codigo;
                // The 4 bytes are consumed even when the result is null. If fewer than 4 remain,
                // ToInt32 throws and the wrapped message reports the remaining size.
                messageBytes = messageBytes.Skip(4).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing Code or Seq. Parameter Name: " +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageSize + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        /// <summary>
        /// This method parses PersonCode parameter of the message.
        /// </summary>
        private void ParsePersonCode()
        {
            int messageSize = messageBytes.Length;

            // When fewer than 30 bytes remain, the field is skipped without error: strCode keeps
            // its earlier value and no bytes are consumed.
            if (messageSize >= PERSON_CODE_BYTES_SIZE)
            {
                try
                {
                    // Encoding.Default depends on the runtime (the system ANSI code page on .NET
                    // Framework, UTF-8 on .NET Core and later). Trailing NUL padding is removed,
                    // but embedded NULs and trailing spaces stay.
                    this.strCode = Encoding.Default.GetString(messageBytes, 0, PERSON_CODE_BYTES_SIZE).TrimEnd('\0');
                    messageBytes = messageBytes.Skip(PERSON_CODE_BYTES_SIZE).ToArray();
                }
                catch (Exception ex)
                {
                    throw new Exception("Error parsing PersonCode. " +
                                            "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                            "MessageBytes_Size: [ " + messageSize + " ] - " +
                                            "Error Message:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// This method parses GCMsgName parameter of the message.
        /// </summary>
        private void ParseGCMsgName(bool ignoreCode)
        {
            // Both layouts consume 31 bytes. With ignoreCode, the leading 4-byte integer is
            // skipped unread by starting at index 4 and skipping 31. Without it, ParseCode
            // consumes those 4 bytes into code, and the name is read from index 0 and 27 bytes are
            // skipped.
            const int GCMSG_NAME_BYTES_SIZE = 27;
            const int GCMSG_NAME_BYTES_SIZE_IGNORE = 31;
            int sizeOfBytesRead = ignoreCode ? GCMSG_NAME_BYTES_SIZE_IGNORE : GCMSG_NAME_BYTES_SIZE;
            int indexToRead = ignoreCode ? 4 : 0;

            if (!ignoreCode)
                ParseCode();

            try
            {
                // The name is always 27 bytes wide; GetString throws when fewer than indexToRead +
                // 27 bytes remain, for example fewer than 31 with ignoreCode.
                this.name = Encoding.Default.GetString(messageBytes, indexToRead, GCMSG_NAME_BYTES_SIZE).TrimEnd('\0');
                messageBytes = messageBytes.Skip(sizeOfBytesRead).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing GCMsgName. " +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + GCMSG_NAME_BYTES_SIZE + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        /// <summary>
        /// This method parses GCMsgName parameter of the message.
        /// </summary>
        private void ParseGCMsgCodeName(bool ignoreIntegerCode)
        {
            // Reads the 31-byte code-and-name block and then the 30-byte person code, 61 bytes
            // when both are present; the person code stays optional as ParsePersonCode allows.
            ParseGCMsgName(ignoreIntegerCode);
            ParsePersonCode();
        }

        private void ParseExtraId()
        {
            try
            {
                // Zero is rejected with an exception rather than mapped to null, so these messages
                // need a nonzero integer here. The catch rethrows unchanged, so this error and a
                // short-buffer error reach the caller without the message-type context the other
                // parsers add.
                Int32 codigo = BitConverter.ToInt32(messageBytes, 0);

                if(codigo == 0)
                    throw new Exception("Error parsing simple int");

                extra = codigo;

                messageBytes = messageBytes.Skip(4).ToArray();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method parses Quantity parameter of the message.
        /// </summary>
        private void ParseQuant()
        {
            int messageSize = messageBytes.Length;
            try
            {
                float quantidade = BitConverter.ToSingle(messageBytes, 0);
                // Zero maps to null as in ParseFloatValue; -0 also compares equal to 0 and becomes
                // null.
                if (quantidade == 0)
                    quant = null;
                else
                    quant = quantidade;
                messageBytes = messageBytes.Skip(4).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing Quantity. " +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageSize + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        private void ParseIndex()
        {
            // The result is discarded; the read still throws if fewer than 4 bytes remain, and
            // those 4 bytes are then dropped.
            BitConverter.ToInt32(messageBytes, 0);
            messageBytes = messageBytes.Skip(4).ToArray();
        }

        /// <summary>
        /// This method parses FloatValue parameter of the message.
        /// GCProtocol parameter name: VALUE
        /// </summary>
        private void ParseFloatValue(string floatPropertyName)
        {
            int messageSize = messageBytes.Length;

            try
            {
                float? value;
                // The float is read twice from the same offset and an exact 0 becomes null; NaN
                // does not compare equal to 0, so it is stored as NaN.
                if (BitConverter.ToSingle(messageBytes, 0) == 0)
                    value = null;
                else
                    value = BitConverter.ToSingle(messageBytes, 0);

                // floatPropertyName must name a public float? property of this class (value,
                // quant, diffAbs or diffPerc). An unknown name makes GetProperty return null, and
                // the resulting NullReferenceException is wrapped with that name in the message.
                this.GetType().GetProperty(floatPropertyName).SetValue(this, value, null);
                messageBytes = messageBytes.Skip(4).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing float value. " +
                                        "Parameter Name: [ " + floatPropertyName + " ]" +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageSize + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        /// <summary>
        /// This method parses Double value parameter of the message.
        /// GCProtocol parameter name: QtdDouble
        /// </summary>
        private void ParseDouble(string doublePropertyName)
        {
            try
            {
                // No zero-to-null mapping here, so 0.0 is stored as 0; a boxed double is accepted
                // by a double? property through reflection.
                var value = BitConverter.ToDouble(messageBytes, 0);
                this.GetType().GetProperty(doublePropertyName).SetValue(this, value, null);
                // Consumes 8 bytes; on failure the skip has not run yet, so the reported length is
                // still the size before this read.
                messageBytes = messageBytes.Skip(8).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing double value. " +
                                        "Parameter Name: [ " + doublePropertyName + " ]" +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageBytes.Length + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        private void ParseDate(string datePropertyName)
        {
            try
            {
                // The 8 bytes are a signed count of seconds since the Unix epoch. For example,
                // 86400 gives the epoch plus one day, with Kind set to Utc. Values beyond
                // DateTime's range make AddSeconds throw, and that error is wrapped.
                var dateInIt = BitConverter.ToInt64(messageBytes, 0);

                var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(dateInIt);
                
                this.GetType().GetProperty(datePropertyName).SetValue(this, date, null);
                messageBytes = messageBytes.Skip(8).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing double value. " +
                                        "Parameter Name: [ " + datePropertyName + " ]" +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageBytes.Length + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        /// <summary>
        /// This method parses Name parameter of the message.
        /// </summary>
        private void ParseName()
        {
            int messageSize = messageBytes.Length;

            try
            {
                // As in ParsePersonCode, the field is read only when at least 31 bytes remain;
                // otherwise name keeps its earlier value and nothing is consumed.
                if (messageSize >= NAME_BYTES_SIZE)
                {
                    name = Encoding.Default.GetString(messageBytes, 0, NAME_BYTES_SIZE).TrimEnd('\0');
                    messageBytes = messageBytes.Skip(NAME_BYTES_SIZE).ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing Name. " +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageSize + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads a sell-item body of 4 + 4 + 4 + 31 + 256 = 299 bytes: code, quantity, unit value,
        /// a 31-byte field and a 256-byte field. SellItem and SellItemEx share this prefix and
        /// differ only in what follows it.
        /// </summary>
        private void ParseSellItem()
        {
            // Parse code int;
            ParseCode();
            // Parse quant (float);
            ParseQuant();
            // Parse valor (float);
            ParseFloatValue("value");
            // Parse nome
            ParseName();
            // Description
            ParseDescriptionOrReason("desc");

            // The fields are then moved. For example, a 31-byte field "A" and a description "B"
            // end as productId "A", name "B" and an empty desc.
            productId = name;
            name = desc;
            desc = string.Empty;
        }

        /// <summary>
        /// This method parses Description or Reason parameter of the message.
        /// </summary>
        private void ParseDescriptionOrReason(string propertyName)
        {
            int messageSize = messageBytes.Length;

            try
            {
                // Always needs the full 256 bytes: GetString throws when fewer remain, and the
                // error is wrapped, unlike the optional name and person-code fields. propertyName
                // must name a public string property such as desc or strReason.
                this.GetType().GetProperty(propertyName).SetValue(this, Encoding.Default.GetString(messageBytes, 0, DESCRIPTION_BYTES_SIZE).TrimEnd('\0'), null);
                messageBytes = messageBytes.Skip(DESCRIPTION_BYTES_SIZE).ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing Description or Reason. " +
                                        "Parameter Name: [ " + propertyName + " ]" +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageSize + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        private void ParseSellItemExAdditionalInfo()
        {
            int messageSize = messageBytes.Length;
            try
            {
                // Only 0x59 is read as true; any other byte, including 0x79 or 0, gives false.
                // isUnit and isScanned are required: an empty remainder throws
                // IndexOutOfRangeException, which is wrapped.
                isUnit = messageBytes[0] == 0x59;//equivale a 'Y'
                messageBytes = messageBytes.Skip(1).ToArray();
                isScanned = messageBytes[0] == 0x59;
                messageBytes = messageBytes.Skip(1).ToArray();

                // The third flag is optional, so SellItemEx bodies of 301 or 302 bytes are both
                // accepted; with 301, mustIgnore stays null.
                if (messageBytes.Length >= 1)
                {
                    mustIgnore = messageBytes[0] == 0x59;
                    messageBytes = messageBytes.Skip(1).ToArray();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing SellItemExAdditionalInfo. " +
                                        "MessageType: [" + Enum.GetName(typeof(GCMsgType), msgType) + " ] - " +
                                        "MessageBytes_Size: [ " + messageSize + " ] - " +
                                        "Error Message:" + ex.Message);
            }
        }

        /// <summary>
        /// Parse all information after the first 13 bytes, which are the same in all messages received.
        /// </summary>
        private void ProcessSpecificMessage()
        {
            // Each case lists its parser calls in wire order; since every parser starts at index
            // 0, reordering calls reads bytes into the wrong fields. Types without a case, such as
            // Hello, OpenPdv, ClosePdv and PdvAlive, have no body parsed, and bytes left after the
            // last parser are not checked.
            switch (msgType)
            {

                // These four types carry only the 4-byte code.
                case GCMsgType.GCMsgTypeOpenTicket:
                case GCMsgType.GCMsgTypeCloseDoc:
                case GCMsgType.GCMsgTypeCancelTicket:
                case GCMsgType.GCMsgTypeRegisterCounting:
                    {
                        // Parse code int;
                        ParseCode();
                    } break;
                case GCMsgType.GCMsgTypeSellItem:
                    {
                        ParseSellItem();
                        // SellItem ends with a 4-byte index that is discarded, for a body of 303
                        // bytes.
                        ParseIndex();
                    } break;
                case GCMsgType.GCMsgTypeSellItemEx:
                    {
                        ParseSellItem();
                        // SellItemEx has the one-byte flags read by ParseSellItemExAdditionalInfo
                        // in place of the index.
                        ParseSellItemExAdditionalInfo();
                    } break;
                // Payment, cancel payment, operation, withdraw, deposit and query product share
                // one layout: code, 31-byte name, 256-byte description and then the value, 4 + 31
                // + 256 + 4 = 295 bytes. Here value comes last, while in sell-item and cancel-item
                // messages it comes before the name.
                case GCMsgType.GCMsgTypePayment:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                        // Parse valor (float);
                        ParseFloatValue("value");
                    } break;
                // Same order as the start of ParseSellItem but without the field swap, so name and
                // desc keep the text as read.
                case GCMsgType.GCMsgTypeCancelItemDesc:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse quant (float);
                        ParseQuant();
                        // Parse valor (float);
                        ParseFloatValue("value");
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                    } break;
                // Cancel item carries only code, quantity and value, 12 bytes in all.
                case GCMsgType.GCMsgTypeCancelItem:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse quant (float);
                        ParseQuant();
                        // Parse valor (float);
                        ParseFloatValue("value");
                    } break;
                case GCMsgType.GCMsgTypeCancelPayment:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                        // Parse valor (float);
                        ParseFloatValue("value");
                    } break;
                // diffAbs and diffPerc are each stored as null when their wire value is 0.
                case GCMsgType.GCMsgTypeItemDiff:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse diffAbs (float);
                        ParseFloatValue("diffAbs");
                        // Parse diffPerc (float);
                        ParseFloatValue("diffPerc");
                    } break;
                // Same start as ItemDiff, then one byte is dropped before a 256-byte reason that
                // goes to strReason rather than desc: 4 + 4 + 4 + 1 + 256 = 269 bytes.
                case GCMsgType.GCMsgTypeItemDiffEx:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse diffAbs (float);
                        ParseFloatValue("diffAbs");
                        // Parse diffPerc (float);
                        ParseFloatValue("diffPerc");
                        // Ignoring 1 more byte... =/
                        messageBytes = messageBytes.Skip(1).ToArray();
                        // Parse Description
                        ParseDescriptionOrReason("strReason");
                    } break;
                case GCMsgType.GCMsgTypeCash:
                    {
                        ParseCode();
                        // Only code 1 gives the opening name and extra 1; any other code,
                        // including a -1 that ParseCode stored as null, gives the closing name and
                        // extra 0.
                        name = code == 1 ? "Abertura de Gaveta" : "Fechamento de Gaveta";
                        extra = code == 1 ? 1 : 0;
                    } break;
                case GCMsgType.GCMsgTypeOperation:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                        // Parse valor (float);
                        ParseFloatValue("value");
                    } break;
                case GCMsgType.GCMsgTypeQueryProduct:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                        // Parse valor (float);
                        ParseFloatValue("value");

                        // Same swap as in ParseSellItem: the 31-byte field goes to productId, the
                        // description to name, and desc is cleared.
                        productId = name;
                        name = desc;
                        desc = "";
                    } break;
                case GCMsgType.GCMsgTypeWithdraw:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                        // Parse valor (float);
                        ParseFloatValue("value");

                        // The prefix is always applied. For example, name "Caixa 2" becomes
                        // "Sangria - Caixa 2", while an empty or whitespace name becomes just
                        // "Sangria".
                        name = "Sangria" + (!string.IsNullOrWhiteSpace(name) ? " - " + name : "");
                    } break;
                case GCMsgType.GCMsgTypeDeposit:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                        // Parse valor (float);
                        ParseFloatValue("value");

                        // Same rule with the deposit prefix: a blank name yields "Suprimento"
                        // alone.
                        name = "Suprimento" + (!string.IsNullOrWhiteSpace(name) ? " - " + name : "");
                    } break;
                case GCMsgType.GCMsgTypeTicketDiff:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse diffAbs (float);
                        ParseFloatValue("diffAbs");
                        // Parse diffPerc (float);
                        ParseFloatValue("diffPerc");
                    } break;
                case GCMsgType.GCMsgTypeDemagnetize:
                    {
                        // No body bytes are parsed; both text fields get fixed literals, and code,
                        // value and the rest keep their Initialize values.
                        name = "Desmagnetização";
                        desc = "Desmagentização";
                    } break;
                case GCMsgType.GCMsgTypeDetail:
                    {
                        // Parse code int
                        ParseCode();
                        // Parse nome
                        ParseName();
                        // Parse Description
                        ParseDescriptionOrReason("desc");
                    } break;
                case GCMsgType.GCMsgTypeNulifyTicket:
                    {
                        ParseCode();
                        // The code is followed by a required nonzero integer stored in extra; a
                        // zero there makes the whole construction fail.
                        ParseExtraId();
                    } break;
                // Person messages and several transfer notices read the 31-byte code-and-name
                // block with its leading integer skipped, so code stays null, then an optional
                // 30-byte person code into strCode.
                case GCMsgType.GCMsgTypePerson:
                case GCMsgType.GCMsgTypeCustomer:
                case GCMsgType.GCMsgTypeSupervisor:
                case GCMsgType.GCMsgTypeGenericError:
                case GCMsgType.GCMsgTypeInterruptTransfer:
                case GCMsgType.GCMsgTypeCancelTransfer:
                case GCMsgType.GCMsgTypeNotifyClerk:
                case GCMsgType.GCMsgTypeNotifySupplier:
                    {
                        ParseGCMsgCodeName(true);
                    } break;
                // Only the 31-byte block is read, with no person code; code stays null because
                // ignoreCode is true.
                case GCMsgType.GCMsgTypeOpenDoc:
                case GCMsgType.GCMsgTypeResumeTransfer:
                case GCMsgType.GCMsgTypeCloseTransfer:
                    {
                        ParseGCMsgName(true);
                    } break;

                // The code-and-name block and person code are followed by an 8-byte epoch-seconds
                // date. If the person code was skipped for lack of 30 bytes, ParseDate reads from
                // that same position instead.
                case GCMsgType.GCMsgTypeOpenTransfer:
                    {
                        ParseGCMsgCodeName(true);
                        ParseDate("genericDate");
                    }
                    break;

                case GCMsgType.GCMsgTypeNotifyTransferType:
                    {
                        // Here the leading integer is parsed into code, and the name is read from
                        // the 27 bytes after it.
                        ParseGCMsgName(false);
                    } break;
                // Transfer-item layout: 4-byte code, 27-byte name, 31-byte name, 256-byte
                // description, 4-byte nonzero integer, 8-byte double and 8-byte date, 338 bytes
                // when all are present.
                case GCMsgType.GCMsgTypeTransferItem:
                    {
                        ParseGCMsgName(false); //productID (stores transfer ID)
                        // productId must take the 27-byte name before ParseName overwrites name
                        // with the 31-byte field that follows.
                        productId = name;

                        ParseName(); //productName
                        ParseDescriptionOrReason("desc");//product desc (empty)
                        ParseExtraId(); //stores item quantity
                        ParseDouble("quantityDouble"); //storees weight qtd (kg in this case)
                        ParseDate("genericDate");
                    } break;
                case GCMsgType.GCMsgTypeNotifyTransport:
                    {
                        ParseGCMsgCodeName(true);
                        // The first name is moved to desc before ParseName reads a second 31-byte
                        // name, and the trailing 256 bytes go to strReason.
                        desc = name;
                        ParseName();
                        ParseDescriptionOrReason("strReason");
                    } break;
                case GCMsgType.GCMsgTypeCancelTransferItem:
                    {
                        // Parse code int;
                        ParseCode();
                        // Parse quant (float);
                        ParseFloatValue("quant");
                    } break;
                // Unknown and header-only types end parsing here, keeping only the header fields
                // and the Initialize defaults.
                default:
                    break;
            }
        }

        #endregion
    }
}
