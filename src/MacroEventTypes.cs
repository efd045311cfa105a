/*
 * Event categories shown in monitoring, marked as a data contract so members serialize by name;
 * NullValue (-1) is the empty marker.
 */
using System.Runtime.Serialization;
namespace Libs
{
    /// <summary>
    /// Macro Events, to be seen in the monitoring
    /// </summary>
    [DataContract]
    public enum MacroEventTypes
    {
        [EnumMember]NullValue = -1,
        [EnumMember]Hello = 0,
        [EnumMember]PosOpen = 1,
        [EnumMember]PosClose = 2,
        [EnumMember]PosOffline = 3,
        [EnumMember]PosOnline = 4,
        [EnumMember]Person = 5,
        /// <summary>
        /// Values 6 and 9 are unused, so numbering jumps from Person (5) to GenericOperation (7)
        /// and from TicketOrDocumentOperation (8) to DiffOperation (10).
        /// </summary>
        [EnumMember]GenericOperation = 7,
        [EnumMember]TicketOrDocumentOperation = 8,
        [EnumMember]DiffOperation = 10,
        [EnumMember]QueryOperation = 11,
        [EnumMember]SyncError = 12,
        [EnumMember]BadCameraSignal = 13,
        [EnumMember]LostCameraSignal = 14,
        [EnumMember]IncompleteOperation = 15,
        [EnumMember]DVREvent = 16,
        [EnumMember]WarningWithoutEvent = 17,
        [EnumMember]NullifyTicketOperation = 18,
        [EnumMember]TransferOperation = 19
    };
}
