/*
 * Exposes each error message of ResErrors.resx as a static string property that reads its entry
 * through one shared ResourceManager at the moment it is read. Culture picks the translation for
 * every property, and because it is static, setting it once changes all messages for every caller
 * in the process.
 */
using System.Globalization;
using System.Resources;

namespace DaltaVik.CustomerUI.Resources
{
    /// <summary>
    /// The portal's error messages (ResErrors.resx) in the current UI culture.
    /// </summary>
    public class ResErrors
    {
        /// <summary>
        /// Created once. The manager looks up resources named after this type's full name in its
        /// assembly, so renaming or moving the class breaks every lookup unless the resources move
        /// with it.
        /// </summary>
        private static readonly ResourceManager _resourceManager = new ResourceManager(typeof(ResErrors));

        /// <summary>
        /// Public so other code can read keys by string, including keys that have no property here.
        /// </summary>
        public static ResourceManager ResourceManager => _resourceManager;

        /// <summary>
        /// The culture to read; null reads the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property reads the resource anew on every access. It returns null when the key is
        /// absent from the culture and its fallbacks, so a misspelt key string shows up as a null
        /// message, not as a compile error.
        /// </summary>
        public static string ACCESS_TOKEN_IS_INVALID => _resourceManager.GetString("ACCESS_TOKEN_IS_INVALID", Culture);
        public static string ACCOUNT_LOCKED_MESSAGE => _resourceManager.GetString("ACCOUNT_LOCKED_MESSAGE", Culture);
        public static string ACCOUNT_LOCKED_STRING => _resourceManager.GetString("ACCOUNT_LOCKED_STRING", Culture);
        public static string ACCOUNT_LOCKED_WITH_EMAIL_SEND_MESSAGE => _resourceManager.GetString("ACCOUNT_LOCKED_WITH_EMAIL_SEND_MESSAGE", Culture);
        public static string ACCOUNT_LOCK_WARNING => _resourceManager.GetString("ACCOUNT_LOCK_WARNING", Culture);
        /// <summary>
        /// Every property name equals its key string, so adding a message means adding the entry to
        /// the resx and a matching property here.
        /// </summary>
        public static string ALL_METERS_WERE_MISSING => _resourceManager.GetString("ALL_METERS_WERE_MISSING", Culture);
        public static string CHECK_INDIVIDUAL_METERS_FOR_STATUS => _resourceManager.GetString("CHECK_INDIVIDUAL_METERS_FOR_STATUS", Culture);
        public static string CURRENT_PASSWORD_DOES_NOT_VALIDATE => _resourceManager.GetString("CURRENT_PASSWORD_DOES_NOT_VALIDATE", Culture);
        public static string CUSTOMER_NUMBER_IS_NOT_VALID_MSG => _resourceManager.GetString("CUSTOMER_NUMBER_IS_NOT_VALID_MSG", Culture);
        public static string EMAIL_ADDRESS_IN_USE_WEB_ACCOUNT_NOT_VALID => _resourceManager.GetString("EMAIL_ADDRESS_IN_USE_WEB_ACCOUNT_NOT_VALID", Culture);
        public static string EMAIL_IN_USE_EXTRA_HINT => _resourceManager.GetString("EMAIL_IN_USE_EXTRA_HINT", Culture);
        public static string EQUIPMENT_PRIMARY_NOTE_ERROR_MSG => _resourceManager.GetString("EQUIPMENT_PRIMARY_NOTE_ERROR_MSG", Culture);
        public static string METER_READING_BELOW_LAST_READING => _resourceManager.GetString("METER_READING_BELOW_LAST_READING", Culture);
        public static string METER_READING_IS_MISSING => _resourceManager.GetString("METER_READING_IS_MISSING", Culture);
        public static string METER_READING_OUTSIDE_SANITY_CHECK => _resourceManager.GetString("METER_READING_OUTSIDE_SANITY_CHECK", Culture);
        public static string METER_READING_ROLLED_OVER => _resourceManager.GetString("METER_READING_ROLLED_OVER", Culture);
        public static string METERS_WERE_POSTED => _resourceManager.GetString("METERS_WERE_POSTED", Culture);
        public static string NO_METERS_WERE_POSTED => _resourceManager.GetString("NO_METERS_WERE_POSTED", Culture);
        public static string NO_RIGHTS_FOR_THIS_LOCATION => _resourceManager.GetString("NO_RIGHTS_FOR_THIS_LOCATION", Culture);
        public static string PASSWORDS_MUST_MATCH => _resourceManager.GetString("PASSWORDS_MUST_MATCH", Culture);
        public static string PASSWORDS_TOO_SHORT => _resourceManager.GetString("PASSWORDS_TOO_SHORT", Culture);
        public static string PASSWORD_STRENGTH_ERROR => _resourceManager.GetString("PASSWORD_STRENGTH_ERROR", Culture);
        public static string PRIOR_PASSWORD_REUSE_ERROR => _resourceManager.GetString("PRIOR_PASSWORD_REUSE_ERROR", Culture);
        public static string SYSTEM_NOT_ENABLED => _resourceManager.GetString("SYSTEM_NOT_ENABLED", Culture);
        public static string THERE_WAS_A_PROBLEM_CHANGING_YOUR_PASSWORD => _resourceManager.GetString("THERE_WAS_A_PROBLEM_CHANGING_YOUR_PASSWORD", Culture);
        public static string THE_SERVER_IS_UNAVAILABLE_AT_THIS_TIME => _resourceManager.GetString("THE_SERVER_IS_UNAVAILABLE_AT_THIS_TIME", Culture);
        public static string UNKNOWN_ERROR_MSG => _resourceManager.GetString("UNKNOWN_ERROR_MSG", Culture);
        public static string USERNAME_PASSWORD_INCORRECT_MSG => _resourceManager.GetString("USERNAME_PASSWORD_INCORRECT_MSG", Culture);
        /// <summary>
        /// Lookups are case-sensitive unless IgnoreCase is set on the manager, so each key must
        /// match its resx name exactly, letter case included.
        /// </summary>
        public static string WE_COULD_NOT_VALIDATE_YOUR_ADDRESS_PLEASE_TRY_AGAIN_MSG => _resourceManager.GetString("WE_COULD_NOT_VALIDATE_YOUR_ADDRESS_PLEASE_TRY_AGAIN_MSG", Culture);
    }
}
