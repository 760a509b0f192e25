using System;
using System.Configuration;
using System.Web;
using DG.DB;
using DG.Utils;
using DG.Utils.Conversion;

namespace Globals
{
    /// <summary>
    /// The site's options: a row of the company database's WebOptions, else the web.config
    /// appSettings value of that name, else "". An option set without saving holds for this
    /// ASP.NET session only.
    /// </summary>
    public static class Configuration
    {
        private const string SESSION_PREFIX = "Option.";

        public static string GetOption(string sName)
        {
            string sValue = HttpContext.Current?.Session?[SESSION_PREFIX + sName] as string;
            if (sValue != null)
            {
                return sValue;
            }
            try
            {
                SQLString sql = new SQLString("SELECT OptionValue FROM WebOptions WHERE OptionName = [@Name]");
                sql.addString("@Name", sName);
                sValue = Connection.GetSingleDBValueNZString(sql.getSQLString());
            }
            catch (InvalidOperationException)
            {
                // No connection is open yet, as on the sign-in page when the database is down.
            }
            return string.IsNullOrEmpty(sValue) ? ConfigurationManager.AppSettings[sName] ?? "" : sValue;
        }

        public static bool GetOptionBool(string sName)
        {
            return General.ConvertToBool(GetOption(sName));
        }

        public static void SetOption(string sName, string sValue, bool bSave)
        {
            if (!bSave)
            {
                HttpContext.Current.Session[SESSION_PREFIX + sName] = sValue;
                return;
            }
            SQLString sql = new SQLString("DELETE FROM WebOptions WHERE OptionName = [@Name]");
            sql.addString("@Name", sName);
            Connection.ExecuteSQLString(sql);
            sql = new SQLString("INSERT INTO WebOptions (OptionName, OptionValue) VALUES ([@Name], [@Value])");
            sql.addString("@Name", sName);
            sql.addString("@Value", sValue);
            Connection.ExecuteSQLString(sql);
        }

        public static class Settings
        {
            public static bool EnableLanguageSwitching => GetOptionBool("EnableLanguageSwitching");

            /// <summary>
            /// The culture code of the DefaultLanguage option, which may read "English (en-US)".
            /// </summary>
            public static string DefaultLanguage
            {
                get
                {
                    string sLang = GetOption("DefaultLanguage");
                    int iStart = sLang.IndexOf('('), iEnd = sLang.IndexOf(')');
                    return iStart >= 0 && iEnd > iStart ? sLang.Substring(iStart + 1, iEnd - iStart - 1) : sLang;
                }
            }

            public static int CCVaultProviderID => int.TryParse(GetOption("CCVaultProviderID"), out int iID) ? iID : 0;
            public static bool CCVaultProviderIsSet => CCVaultProviderID > 0;

            /// <summary>
            /// Whether the vault is the site's card vault.
            /// </summary>
            public static bool CCVaultProviderIsEnabled(int iVaultProviderID) => iVaultProviderID > 0 && iVaultProviderID == CCVaultProviderID;
            public static bool DoNotEnforceContactIdentity => GetOptionBool("DoNotEnforceContactIdentity");

            public static class Email
            {
                /// <summary>
                /// The SMTP server, its sign-in and the sender address of the portal's e-mails.
                /// </summary>
                public static void PushSettingsToEmailer(ref Emailer oEmailer)
                {
                    oEmailer.SMTPServer = GetOption("SMTPServer");
                    if (int.TryParse(GetOption("SMTPPort"), out int iPort))
                    {
                        oEmailer.SMTPPort = iPort;
                    }
                    oEmailer.SMTPUser = GetOption("SMTPUser");
                    oEmailer.SMTPPassword = GetOption("SMTPPassword");
                    oEmailer.EnableSSL = GetOptionBool("SMTPEnableSSL");
                    oEmailer.SenderAddress = GetOption("EmailSenderAddress");
                }
            }
        }
    }
}
