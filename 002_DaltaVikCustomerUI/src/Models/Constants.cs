/*
 * Shared integer codes used by the controllers. ErrorCodes and SeverityCodes are passed together
 * to the Gateway Error action, and ErrorCodes also appear in JSON error replies. The list-mode
 * groups select which rows a list action loads. They are const ints on structs, not enums, so they
 * are compared directly with plain int parameters.
 */
namespace DaltaVik.CustomerUI.Models
{
    /// <summary>
    /// The values run from 0 to 14 with no gaps. Unknown (0) is the errorCode used for
    /// message-carrying JSON failures.
    /// </summary>
    public struct ErrorCodes
    {
        public const int Unknown = 0;
        public const int UnauthorizedAccess = 1;
        public const int UnknownException = 2;
        public const int InsufficientRights = 3;
        public const int ServiceCallEntrySuccessful = 4;
        public const int MeterReadEntrySuccessful = 5;
        public const int SalesOrderEntrySuccessful = 6;
        public const int NotSetUpForMeterReads = 7;
        public const int EquipNotMatchedWithCustomer = 8;
        public const int EquipmentRequestNotFound = 9;
        public const int FileWasNotFound = 10;
        public const int UserNotConnectedToCompany = 11;
        public const int SalesOrderEntrySuccessfulSomeItemsWillBeReviewed = 12;
        public const int TheInformationReferencedInTheScannedCodeDoesNotMatch = 13;
        public const int DuplicateScheduledPayment = 14;
    }

    /// <summary>
    /// Ordered from least to most serious, from 0 to 3. UserManagementController uses Warning for
    /// unexpected exceptions and Critical for insufficient rights.
    /// </summary>
    public struct SeverityCodes
    {
        public const int Info = 0;
        public const int OK = 1;
        public const int Warning = 2;
        public const int Critical = 3;
    }

    /// <summary>
    /// Values start at 0, and All is 0, so an int parameter left at its default value selects All.
    /// </summary>
    public struct EquipmentListMode
    {
        public const int All = 0;
        public const int OnContract = 1;
        public const int OffContract = 2;
        public const int Search = 3;
        public const int MixItems = 4;
    }

    /// <summary>
    /// All is also 0 here, and these numbers overlap with EquipmentListMode, so a value means
    /// something only within its own group.
    /// </summary>
    public struct EquipmentMeterListMode
    {
        public const int All = 0;
        public const int Due = 1;
        public const int Search = 2;
        public const int Auto = 3;
    }

    /// <summary>
    /// Values start at 1, so 0 matches no invoice mode.
    /// </summary>
    public struct InvoiceListMode
    {
        public const int All = 1;
        public const int Last30Days = 2;
    }

    /// <summary>
    /// Values start at 1, and quote modes and order modes are mixed in one numbering.
    /// </summary>
    public struct SalesOrderListMode
    {
        public const int QuotesNew = 1;
        public const int Recent30 = 2;
        public const int All = 3;
        public const int QuotesAll = 4;
        public const int QuotesLast30Days = 5;
        public const int QuotesSearch = 6;
    }

    /// <summary>
    /// Values run from 1 to 5, one for each item status that can be listed.
    /// </summary>
    public struct SalesOrderItemListMode
    {
        public const int New = 1;
        public const int Picked = 2;
        public const int Shipped30 = 3;
        public const int BackOrdered = 4;
        public const int Canceled = 5;
    }

    /// <summary>
    /// Values run from 1 to 7, following the order of the service-call stages from Pending to
    /// History.
    /// </summary>
    public struct ServiceCallListMode
    {
        public const int Pending = 1;
        public const int Scheduled = 2;
        public const int Dispatched = 3;
        public const int OnHold = 4;
        public const int Cleared = 5;
        public const int Invoiced = 6;
        public const int History = 7;
    }

    /// <summary>
    /// All is 0 and Open is 1.
    /// </summary>
    public struct EquipmentMoveOrderListMode
    {
        public const int All = 0;
        public const int Open = 1;
    }
}
