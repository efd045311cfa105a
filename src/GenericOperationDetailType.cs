/*
 * Each member takes its number from the DetailTypes member on its right. Casting between the two
 * enums therefore keeps the stored number, and renumbering DetailTypes changes these values too.
 */
namespace Libs
{
    /// <summary>
    /// The stored DetailType numbers (see DetailTypes) that the filter restriction SQL looks for.
    /// </summary>
    public enum GenericOperationDetailType
    {
        TICKETCANCELLATION = DetailTypes.CanceledTicket,
        TICKETZERO = DetailTypes.DiffTicket,
        TICKETQUANTMAX = DetailTypes.DiffAbsTicket,
        TICKETDISCOUNT = DetailTypes.DiffPercTicket,
        ITEMNAO = DetailTypes.DiffItem,
        ITEMCORRECAOPRE = DetailTypes.DiffAbsItem,
        ITEMCORRECAOPOS = DetailTypes.DiffPercItem,
        ITEMSALE = DetailTypes.SellItem,
        CONSDECK = DetailTypes.QueryProduct,
        ITEMPRODUCTCOMANDCANCELLATION = DetailTypes.CancelItem,
        STRUCTUREEXCLUSIONCANCELLATION = DetailTypes.CancelItemDesc,
        OPENPAYMENT = DetailTypes.Payment,
        DEVOLPLANE = DetailTypes.CancelPayment
    }
}
