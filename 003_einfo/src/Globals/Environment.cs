using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using DG.Common.Utils.Encryption;
using DG.Exceptions;
using DG.LM;
using DG.Utils.Net.DGServer;

namespace Globals
{
    /// <summary>
    /// The portal's environment: the signed-in session, the site licence and small helpers of
    /// the pages.
    /// </summary>
    public static class Environment
    {
        private const string PAGE_KEY = "Globals.Environment.Page";
        private static readonly LMH _lmh = new LMH(new LMH.LogEventHandler(sMsg => Trace.WriteLine(sMsg)));

        public static class Constants
        {
            /// <summary>
            /// The web rights of a contact at a customer (ARCustomerContact.WebFeatures); the
            /// values are the FeatureIDs of the WebFeatures rows.
            /// </summary>
            [Flags]
            public enum enmRightsFeatures
            {
                EQUIPMENT = 1,
                SERVICE = 2,
                SALES = 4,
                METERS = 8,
                ACCOUNTS = 16,
                SERVICEHIST = 32,
                ORDERBYCATEGORY = 64,
                USERMANAGER = 128,
                PROPAGATE = 256
            }
        }

        /// <summary>
        /// The signed-in contact's values, kept in the e-info session (einfo.DBSession) that
        /// belongs to this ASP.NET session. Reading one without a session throws.
        /// </summary>
        public static class Session
        {
            /// <summary>
            /// The languages the portal has texts for, by culture code.
            /// </summary>
            public static Dictionary<string, string> _EInfoSpecificAvailableCultures = new Dictionary<string, string>();

            public static void SetEinfoSupportedLanguageCultures()
            {
                lock (_EInfoSpecificAvailableCultures)
                {
                    if (_EInfoSpecificAvailableCultures.Count == 0)
                    {
                        _EInfoSpecificAvailableCultures.Add("en", "English");
                        _EInfoSpecificAvailableCultures.Add("en-US", "English (United States)");
                        _EInfoSpecificAvailableCultures.Add("en-CA", "English (Canada)");
                    }
                }
            }

            public static int CustomerID => IntValue("CustomerID");
            public static int ContactID => IntValue("ContactID");
            public static int MasterCustomerID => IntValue("MasterCustomerID");
            public static int FeatureMask => IntValue("Features");
            public static bool IsMasterMode => IntValue("IsMasterMode") == 1;

            /// <summary>
            /// Kept in the ASP.NET session, so it is there before sign-in. A session that never
            /// showed the sign-in page has what that page sets: the culture code the DefaultLanguage
            /// option names, as in "English (en-US)", else en-US.
            /// </summary>
            public static string UserLanguage
            {
                get
                {
                    return HttpContext.Current.Session["UserLanguage"] as string
                        ?? (Configuration.GetOption("DefaultLanguage").Contains("(") ? Configuration.Settings.DefaultLanguage : "en-US");
                }
                set { HttpContext.Current.Session["UserLanguage"] = value; }
            }

            private static int IntValue(string sName)
            {
                string sValue = einfo.DBSession.Get(sName);
                return string.IsNullOrEmpty(sValue) ? 0 : int.Parse(sValue);
            }
        }

        /// <summary>
        /// The company database (web.config DatabaseName).
        /// </summary>
        public static string dbDatabase => ConfigurationManager.AppSettings["DatabaseName"];

        /// <summary>
        /// The company the portal serves: its database's name.
        /// </summary>
        public static string Company => dbDatabase;

        /// <summary>
        /// The service call the user last opened, kept in the ASP.NET session.
        /// </summary>
        public static int SCallID
        {
            get { return HttpContext.Current.Session["SCallID"] as int? ?? 0; }
            set { HttpContext.Current.Session["SCallID"] = value; }
        }

        /// <summary>
        /// Binds the environment to the page that serves this request.
        /// </summary>
        public static void Init(Page page)
        {
            HttpContext.Current.Items[PAGE_KEY] = page;
        }

        public static void CheckLicense()
        {
            CheckLicense(Features.EINFO);
        }

        /// <summary>
        /// Asks the licence manager, with the site's installed key, for the feature; throws
        /// LicenseException when the key does not load or does not grant it.
        /// </summary>
        public static void CheckLicense(Features feature)
        {
            lock (_lmh)
            {
                _lmh.SetClientSqlServerInfo(ConfigurationManager.AppSettings["DatabaseServer"], ConfigurationManager.AppSettings["DatabaseUser"],
                    new RijndaelHelper("enmParameterType.passwordenc").Decrypt(ConfigurationManager.AppSettings["DatabasePassword"]), "einfo");
                Version ver = typeof(Environment).Assembly.GetName().Version;
                _lmh.SetClientVersion(ver.Major, ver.Minor);
                if (!_lmh.LoadKey(true, ""))
                {
                    throw new LicenseException("Unable to load license key.  Be sure you have a current software license key installed.");
                }
                if (!_lmh.IssueSiteLicense(feature))
                {
                    throw new LicenseException("Access denied.  This feature is not enabled.  Be sure you have a current software license key installed.");
                }
            }
        }

        /// <summary>
        /// Goes on after an error the user need not see; it is written to the trace.
        /// </summary>
        public static void SuppressError(Exception ex)
        {
            Trace.WriteLine("Suppressed: " + ex);
        }

        public static void WriteErrorComment(Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }

        /// <summary>
        /// Null stays null; longer text is cut to iLength characters.
        /// </summary>
        public static string TrimStringToLength(string sValue, int iLength)
        {
            return sValue != null && sValue.Length > iLength ? sValue.Substring(0, iLength) : sValue;
        }

        public static void Redirect(string sUrl)
        {
            HttpContext.Current.Response.Redirect(sUrl, false);
        }

        /// <summary>
        /// Shows the message in an alert on the page given to Init, and writes it to the trace.
        /// </summary>
        public static void MsgBox(string sMessage)
        {
            Trace.WriteLine(sMessage);
            Page page = HttpContext.Current?.Items[PAGE_KEY] as Page;
            if (page != null)
            {
                page.ClientScript.RegisterStartupScript(typeof(Environment), "MsgBox", "alert(" + HttpUtility.JavaScriptStringEncode(sMessage, true) + ");", true);
            }
        }
    }
}
