/*
 * Detail kinds sent to ProcCore, marked as a data contract so each EnumMember value is serialized
 * across service calls by its member name.
 */
namespace Libs
{
    using System.Runtime.Serialization;

	/// <summary>
	/// Type of detail when sent to ProcCore
	/// </summary>
    [DataContract]    
	public enum DetailTypes
	{
        /// <summary>
        /// NullValue (-1) is the named empty value; no member uses 0 or 1, so default(DetailTypes)
        /// or a plain 0 matches no named member.
        /// </summary>
        [EnumMember] NullValue = -1,
        [EnumMember] Cash = 2,
        [EnumMember] Generic = 3,
        [EnumMember] OpenTicket = 4,
        [EnumMember] InterruptedTicket = 5,
        [EnumMember] OpenDocument = 6,
        [EnumMember] CloseDocumentOrTicket = 7,
        [EnumMember] CancellingTicket = 8,
        [EnumMember] CanceledTicket = 9,
        [EnumMember] Operator = 10,
        [EnumMember] Customer = 11,
        /// <summary>
        /// The Diff members split by scope: 12 to 14 name the ticket and 15 to 18 name the item,
        /// with Abs and Perc variants of each.
        /// </summary>
        [EnumMember] DiffTicket = 12,
        [EnumMember] DiffAbsTicket = 13,
        [EnumMember] DiffPercTicket = 14,
        [EnumMember] DiffItem = 15,
        [EnumMember] DiffItemDesc = 16,
        [EnumMember] DiffAbsItem = 17,
        [EnumMember] DiffPercItem = 18,
        [EnumMember] SellItem = 19,
        [EnumMember] Detail = 20,
        [EnumMember] QueryProduct = 21,
        [EnumMember] CancellingItem = 22,
        [EnumMember] CancelItem = 23,
        [EnumMember] CancelItemDesc = 24,
        [EnumMember] Payment = 25, 
        [EnumMember] CancelPayment = 26,
        [EnumMember] Warning = 27, 
        [EnumMember] Supervisor = 28,
        [EnumMember] SellItemEx = 29,
        [EnumMember] DiffItemEx = 30,
        [EnumMember] Demagnetize = 31,
        [EnumMember] SyncError = 32,
        [EnumMember] NullifyTicket = 33,
        [EnumMember] UserMark = 34,
        /// <summary>
        /// Transfer details 35 to 46 match GCMsgType 74 to 85 name for name, each exactly 39 lower;
        /// for example, OpenTransfer is 35 and GCMsgTypeOpenTransfer is 74.
        /// </summary>
        [EnumMember] OpenTransfer = 35,
        [EnumMember] InterruptTransfer = 36,
        [EnumMember] ResumeTransfer = 37,
        [EnumMember] CancelTransfer = 38,
        [EnumMember] CloseTransfer = 39,
        [EnumMember] NotifyTransferType = 40,
        [EnumMember] NotifyClerk = 41,
        [EnumMember] NotifySupplier = 42,
        [EnumMember] NotifyTransport = 43,
        [EnumMember] RegisterCounting = 44,
        [EnumMember] TransferItem = 45, 
        [EnumMember] CancelTransferItem = 46
    };
}
