using System.Collections.Generic;

namespace einfo
{
    public static class Global
    {
        /// <summary>
        /// The culture codes of the languages the portal has texts for.
        /// </summary>
        public static IEnumerable<string> AvailableLanguages
        {
            get
            {
                Globals.Environment.Session.SetEinfoSupportedLanguageCultures();
                return Globals.Environment.Session._EInfoSpecificAvailableCultures.Keys;
            }
        }
    }
}
