/*
 * Message types grouped by value range: 10 to 12 cover connection status, 20 to 26 PDV, operator
 * and cash operations, 40 to 48 tickets, documents, customer and supervisor, 59 to 73 items,
 * payments and errors, and 74 to 85 transfers. Each type from 10 up carries a Portuguese
 * Description label.
 */
namespace Libs
{
	using System.ComponentModel;

	/// <summary>
	/// RendaNex Message Types. It can be an Heartbeat or an Event, like a Payment
	/// </summary>
	/// 
	public enum GCMsgType
	{
		//some negative values to node.js versions
        GCMsgEmptyQueue = -1,
		/// <summary>
		/// GCMsgTypeNone and GCMsgEmptyQueue have no Description attribute, so a
		/// DescriptionAttribute lookup finds no label for them; None is also the default value.
		/// </summary>
		GCMsgTypeNone = 0,
        [Description("Hello")] GCMsgTypeHello = 10,
        [Description("PDV Offline")] GCMsgTypeOffline = 11,
        [Description("Alive")] GCMsgTypePdvAlive = 12,
        [Description("Abre PDV")] GCMsgTypeOpenPdv = 20,
        [Description("Fecha PDV")] GCMsgTypeClosePdv = 21,
        [Description("Informa Operador")] GCMsgTypePerson = 22,
        [Description("Suprimento")] GCMsgTypeDeposit = 23,
        [Description("Sangria")] GCMsgTypeWithdraw = 24,
        [Description("Operação")] GCMsgTypeOperation = 25,
        [Description("Abre/Fecha Gaveta")] GCMsgTypeCash = 26,
        [Description("Abre Cupom")] GCMsgTypeOpenTicket = 40,
        [Description("Abre Documento")] GCMsgTypeOpenDoc = 41,
        [Description("Fecha Documento")] GCMsgTypeCloseDoc = 43,
        /// <summary>
        /// These are declared out of value order: CancellingTicket (45) comes before CancelTicket
        /// (44), and 42 is unused. Enum.GetValues sorts members by unsigned value, so it lists 44
        /// first and puts GCMsgEmptyQueue (-1) last.
        /// </summary>
        [Description("Cancelando cupom")] GCMsgTypeCancellingTicket = 45,
        [Description("Cancela cupom")] GCMsgTypeCancelTicket = 44,
        [Description("Informa Cliente")] GCMsgTypeCustomer = 46,
        [Description("Diferença do cupom")] GCMsgTypeTicketDiff = 47,
        [Description("Supervisor")] GCMsgTypeSupervisor = 48,
        /// <summary>
        /// SellItemEx (59) sits just below SellItem (60); the values 49 to 58 are unused.
        /// </summary>
        [Description("Vende ItemEx")] GCMsgTypeSellItemEx = 59,
        [Description("Vende Item")] GCMsgTypeSellItem = 60,
        [Description("Informa detalhe")] GCMsgTypeDetail = 61,
        [Description("Consulta produto")] GCMsgTypeQueryProduct = 62,
        [Description("Cancelando item")] GCMsgTypeCancellingItem = 63,
        [Description("Cancela item")] GCMsgTypeCancelItem = 64,
        [Description("Cancela item - Desc")] GCMsgTypeCancelItemDesc = 65,
        [Description("Diferença do item")] GCMsgTypeItemDiff = 66,
        [Description("Diferença do item - Desc")] GCMsgTypeItemDiffDesc = 67,
        [Description("Forma de Pagamento")] GCMsgTypePayment = 68,
        [Description("Cancela Pagamento")] GCMsgTypeCancelPayment = 69,
        [Description("Diferença EX do item")] GCMsgTypeItemDiffEx = 70,
        [Description("Desmagnetização de etiqueta")] GCMsgTypeDemagnetize = 71,
        [Description("Erro Generico")] GCMsgTypeGenericError = 72,
        [Description("Anula Cupom")] GCMsgTypeNulifyTicket = 73,
        /// <summary>
        /// Transfer types 74 to 85 line up name for name with DetailTypes OpenTransfer (35) through
        /// CancelTransferItem (46).
        /// </summary>
        [Description("Abre Transferência")] GCMsgTypeOpenTransfer = 74,
        [Description("Suspende Transferência")] GCMsgTypeInterruptTransfer = 75,
        [Description("Retoma Transferência")] GCMsgTypeResumeTransfer = 76,
        [Description("Cancela Transferência")] GCMsgTypeCancelTransfer = 77,
        [Description("Fecha Transferência")] GCMsgTypeCloseTransfer = 78,
        [Description("Informa Tipo Transferência")] GCMsgTypeNotifyTransferType = 79,
        [Description("Informa Conferente")] GCMsgTypeNotifyClerk = 80,
        [Description("Informa Fornecedor")] GCMsgTypeNotifySupplier = 81,
        [Description("Informa Saída Veículo")] GCMsgTypeNotifyTransport = 82,
        [Description("Registra Contagem")] GCMsgTypeRegisterCounting = 83,
        [Description("Transfere Item")] GCMsgTypeTransferItem = 84,
        [Description("Cancela Item Transferência")] GCMsgTypeCancelTransferItem = 85
	};
}
