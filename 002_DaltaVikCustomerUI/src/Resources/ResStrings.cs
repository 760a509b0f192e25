/*
 * Gives the portal's display texts from ResStrings.resx as static string properties, each read
 * through one shared ResourceManager when it is accessed and in the culture held by Culture. The
 * properties are sorted by key, so related texts such as month names, payment kinds and order or
 * service call statuses are spread through the list rather than grouped.
 */
using System.Globalization;
using System.Resources;

namespace DaltaVik.CustomerUI.Resources
{
    /// <summary>
    /// The portal's display texts (ResStrings.resx) in the current UI culture.
    /// </summary>
    public class ResStrings
    {
        /// <summary>
        /// Bound to this type's full name, as the error class is bound to its own, but to a
        /// separate resource set, so a key added to the wrong resx reads as null here.
        /// </summary>
        private static readonly ResourceManager _resourceManager = new ResourceManager(typeof(ResStrings));

        /// <summary>
        /// Public so code can look up any key of this resource set by string at run time.
        /// </summary>
        public static ResourceManager ResourceManager => _resourceManager;

        /// <summary>
        /// The culture to read; null reads the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property asks the manager on every read, so a change to Culture or to the thread's
        /// UI culture applies at the next read; this class caches nothing itself.
        /// </summary>
        public static string ACTIVE => _resourceManager.GetString("ACTIVE", Culture);
        public static string ALL_INVOICES => _resourceManager.GetString("ALL_INVOICES", Culture);
        public static string ALL_SALES_ORDERS => _resourceManager.GetString("ALL_SALES_ORDERS", Culture);
        /// <summary>
        /// Each month name is its own key, JANUARY through DECEMBER, with no numeric index, so
        /// turning a month number into a name needs a lookup outside this class.
        /// </summary>
        public static string APRIL => _resourceManager.GetString("APRIL", Culture);
        public static string AUGUST => _resourceManager.GetString("AUGUST", Culture);
        public static string BACK_ORDERED_ITEMS => _resourceManager.GetString("BACK_ORDERED_ITEMS", Culture);
        public static string CANCELED => _resourceManager.GetString("CANCELED", Culture);
        public static string CANCELED_ITEMS => _resourceManager.GetString("CANCELED_ITEMS", Culture);
        /// <summary>
        /// CASH, CHECK, CREDIT_CARD, EFT and OTHER sit near each other only by spelling; nothing
        /// here groups them as one set of payment kinds.
        /// </summary>
        public static string CASH => _resourceManager.GetString("CASH", Culture);
        public static string CHECK => _resourceManager.GetString("CHECK", Culture);
        public static string CLEARED => _resourceManager.GetString("CLEARED", Culture);
        /// <summary>
        /// Plain status words such as COMPLETED, PENDING and SCHEDULED are keys apart from the
        /// SERVICE_CALL_ texts further down, so each can be translated differently.
        /// </summary>
        public static string COMPLETED => _resourceManager.GetString("COMPLETED", Culture);
        public static string CREDIT_CARD => _resourceManager.GetString("CREDIT_CARD", Culture);
        public static string DECEMBER => _resourceManager.GetString("DECEMBER", Culture);
        public static string DISPATCHED => _resourceManager.GetString("DISPATCHED", Culture);
        public static string EFT => _resourceManager.GetString("EFT", Culture);
        public static string EMAIL_ADDRESS_CANNOT_BE_EMPTY => _resourceManager.GetString("EMAIL_ADDRESS_CANNOT_BE_EMPTY", Culture);
        public static string EMAIL_ADDRESS_IS_ALREADY_BEING_USED => _resourceManager.GetString("EMAIL_ADDRESS_IS_ALREADY_BEING_USED", Culture);
        public static string EQUIPMENT_PRIMARY_NOTE_SAVE_MSG => _resourceManager.GetString("EQUIPMENT_PRIMARY_NOTE_SAVE_MSG", Culture);
        public static string FEBRUARY => _resourceManager.GetString("FEBRUARY", Culture);
        public static string HOLD => _resourceManager.GetString("HOLD", Culture);
        public static string INVOICE => _resourceManager.GetString("INVOICE", Culture);
        public static string INVOICED => _resourceManager.GetString("INVOICED", Culture);
        public static string INVOICES => _resourceManager.GetString("INVOICES", Culture);
        public static string JANUARY => _resourceManager.GetString("JANUARY", Culture);
        public static string JULY => _resourceManager.GetString("JULY", Culture);
        public static string JUNE => _resourceManager.GetString("JUNE", Culture);
        /// <summary>
        /// The properties take no arguments and return the stored text as it stands; any
        /// placeholder in a resx text is left for the reader to fill.
        /// </summary>
        public static string LOG_IN => _resourceManager.GetString("LOG_IN", Culture);
        public static string MARCH => _resourceManager.GetString("MARCH", Culture);
        public static string MAY => _resourceManager.GetString("MAY", Culture);
        public static string METER_READINGS_SAVED => _resourceManager.GetString("METER_READINGS_SAVED", Culture);
        public static string NEWLY_SUBMITTED => _resourceManager.GetString("NEWLY_SUBMITTED", Culture);
        public static string NEW_ITEMS => _resourceManager.GetString("NEW_ITEMS", Culture);
        public static string NEW_PASSWORD_MESSAGE => _resourceManager.GetString("NEW_PASSWORD_MESSAGE", Culture);
        public static string NEW_USER_PROFILE => _resourceManager.GetString("NEW_USER_PROFILE", Culture);
        public static string NOVEMBER => _resourceManager.GetString("NOVEMBER", Culture);
        public static string NO_LIMIT => _resourceManager.GetString("NO_LIMIT", Culture);
        public static string OCTOBER => _resourceManager.GetString("OCTOBER", Culture);
        public static string OK_TO_INVOICE => _resourceManager.GetString("OK_TO_INVOICE", Culture);
        public static string ON_HOLD => _resourceManager.GetString("ON_HOLD", Culture);
        public static string OTHER => _resourceManager.GetString("OTHER", Culture);
        public static string PAID => _resourceManager.GetString("PAID", Culture);
        public static string PAYMENT => _resourceManager.GetString("PAYMENT", Culture);
        public static string PENDING => _resourceManager.GetString("PENDING", Culture);
        public static string PICKED_ITEMS => _resourceManager.GetString("PICKED_ITEMS", Culture);
        public static string RESET_PASSWORD_MESSAGE => _resourceManager.GetString("RESET_PASSWORD_MESSAGE", Culture);
        public static string RESTORE_PASSWORD_FAILURE_MSG => _resourceManager.GetString("RESTORE_PASSWORD_FAILURE_MSG", Culture);
        public static string RESTORE_PASSWORD_SUCCESS_MSG => _resourceManager.GetString("RESTORE_PASSWORD_SUCCESS_MSG", Culture);
        public static string SALES_ORDERS => _resourceManager.GetString("SALES_ORDERS", Culture);
        public static string SCHEDULED => _resourceManager.GetString("SCHEDULED", Culture);
        public static string SEPTEMBER => _resourceManager.GetString("SEPTEMBER", Culture);
        /// <summary>
        /// SERVICE_CALLS and the SERVICE_CALL_ keys below are separate texts from the plain status
        /// words above, so changing PENDING leaves SERVICE_CALL_PENDING as it was.
        /// </summary>
        public static string SERVICE_CALLS => _resourceManager.GetString("SERVICE_CALLS", Culture);
        public static string SERVICE_CALLS_CLEARED => _resourceManager.GetString("SERVICE_CALLS_CLEARED", Culture);
        public static string SERVICE_CALL_DISPATCHED => _resourceManager.GetString("SERVICE_CALL_DISPATCHED", Culture);
        public static string SERVICE_CALL_HISTORY => _resourceManager.GetString("SERVICE_CALL_HISTORY", Culture);
        public static string SERVICE_CALL_INVOICED => _resourceManager.GetString("SERVICE_CALL_INVOICED", Culture);
        public static string SERVICE_CALL_ON_HOLD => _resourceManager.GetString("SERVICE_CALL_ON_HOLD", Culture);
        public static string SERVICE_CALL_PENDING => _resourceManager.GetString("SERVICE_CALL_PENDING", Culture);
        public static string SERVICE_CALL_SCHEDULED => _resourceManager.GetString("SERVICE_CALL_SCHEDULED", Culture);
        /// <summary>
        /// The thirty days is part of the resource text itself, here and in WITHIN_LAST_30_DAYS,
        /// and not a value this class fills in.
        /// </summary>
        public static string SHIPPED_ITEMS_LAST_30_DAYS => _resourceManager.GetString("SHIPPED_ITEMS_LAST_30_DAYS", Culture);
        public static string SIGNUP => _resourceManager.GetString("SIGNUP", Culture);
        public static string SIGNUP_COMPLETE => _resourceManager.GetString("SIGNUP_COMPLETE", Culture);
        /// <summary>
        /// The temporary password's subject and body are two separate keys, read independently, so
        /// both need a translation in every culture.
        /// </summary>
        public static string TEMPORARY_PASSWORD_MESSAGE => _resourceManager.GetString("TEMPORARY_PASSWORD_MESSAGE", Culture);
        public static string TEMPORARY_PASSWORD_SUBJECT => _resourceManager.GetString("TEMPORARY_PASSWORD_SUBJECT", Culture);
        public static string THANK_YOU_MULTIPLE_ORDERS_SUBMITTED_AND_WILL_BE_PROCESSED => _resourceManager.GetString("THANK_YOU_MULTIPLE_ORDERS_SUBMITTED_AND_WILL_BE_PROCESSED", Culture);
        public static string THANK_YOU_USER_MANAGEMENT_SUCCESS_MESSAGE => _resourceManager.GetString("THANK_YOU_USER_MANAGEMENT_SUCCESS_MESSAGE", Culture);
        public static string THANK_YOU_YOUR_ORDER_HAS_BEEN_SUBMITTED_AND_WILL_BE_PROCESSED => _resourceManager.GetString("THANK_YOU_YOUR_ORDER_HAS_BEEN_SUBMITTED_AND_WILL_BE_PROCESSED", Culture);
        public static string UNAPPLIED => _resourceManager.GetString("UNAPPLIED", Culture);
        public static string UNPAID => _resourceManager.GetString("UNPAID", Culture);
        public static string UPGRADE_USER_PROFILE => _resourceManager.GetString("UPGRADE_USER_PROFILE", Culture);
        public static string USER_NOT_LINKED_SAVE_NOT_VALID => _resourceManager.GetString("USER_NOT_LINKED_SAVE_NOT_VALID", Culture);
        public static string USER_PROFILE => _resourceManager.GetString("USER_PROFILE", Culture);
        /// <summary>
        /// As with every property, the key string must match the resx entry exactly, since a
        /// mismatch gives null instead of an error.
        /// </summary>
        public static string WITHIN_LAST_30_DAYS => _resourceManager.GetString("WITHIN_LAST_30_DAYS", Culture);
    }
}
