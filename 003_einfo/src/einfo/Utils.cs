/*
 * Holds request-level helpers: a license and feature-bit check that redirects to the login page on
 * failure, a counter read from a stored procedure, and the choice of a session language.
 * DetermineUserSessionLang tries its sources in a fixed order and stops at the first one
 * SetSessionLang accepts. SetSessionLang only ever stores a value taken from
 * Global.AvailableLanguages. Everything here reads HttpContext.Current or the session, so it needs
 * a live request.
 */
using System;
using System.Net.Mail;
using System.Web;

using DG;
using DG.DB;
using DG.Utils;

using Globals;
using static Globals.Configuration;


namespace einfo
{
	public class Utils
	{
		public Utils() { }

        public static bool IsLocalRequest
        {
            get { return HttpContext.Current.Request.IsLocal; }
        }

        public bool CheckCustomerAccess(int iCustomerID , int iCustomerFeatures , Globals.Environment.Constants.enmRightsFeatures enmFeatureFlag)
        {
            try
            {
                // Any exception from the license check becomes a redirect with ErrID=2 and a false
                // result.
                Globals.Environment.CheckLicense();
            }
            catch
            {
                Globals.Environment.Redirect("login.aspx?ErrID=2");
                return false;
            }
            
            // Zero or negative values count as no logged-in customer.
            if(iCustomerID <= 0 || iCustomerFeatures <= 0)
            {
                Globals.Environment.Redirect("login.aspx");
                return false;
            }

		    // Feature rights are a bit mask: with features 5 (binary 101), flag 4 passes since 5 &
		    // 4 = 4, while flag 2 fails since 5 & 2 = 0; a flag of 0 or less requires no feature.
		    int iFeatureFlag = (int)enmFeatureFlag;
		    if(iFeatureFlag > 0)
            {
			    if((iCustomerFeatures & iFeatureFlag)==0)
                {
				    return false;
                }
		    }

		    return true;
	    }

        #region code from Utilities.cs

        public static int GetCounter(string sTable, string sColumn)
        {
            Command oCommand = new Command();
            oCommand.SetProcedure("Co_GetCounter");
            oCommand.AddString("@vs_TableName", sTable);
            oCommand.AddString("@vs_ColumnName", sColumn);
            // Output parameter; its value after ExecuteCommand is the counter returned below.
            oCommand.AddInt("@ri_Counter", 0, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(oCommand);

            return oCommand.ParameterInt("@ri_Counter");
        }
        #endregion

       
        #region UI stuff

        #region Determining the user's language

        public static void DetermineUserSessionLang()
        {
            bool bAssignedLang = false;

            if (!bAssignedLang)
            {
                bAssignedLang = !string.IsNullOrEmpty(Globals.Environment.Session.UserLanguage);
            }

            // Try to determine a session language based on language switching enablement
            // User browser's preferred language, default language, or fall back to en-US.
            if (!bAssignedLang && Settings.EnableLanguageSwitching)
            {
                int iUserLangIdx = 0;
                // Browser languages are tried in the order the request lists them; a null list
                // skips this step.
                while (HttpContext.Current.Request.UserLanguages != null && iUserLangIdx < HttpContext.Current.Request.UserLanguages.Length)
                {
                    string sLang = HttpContext.Current.Request.UserLanguages[iUserLangIdx++];
                    if (SetSessionLang(sLang))
                    {
                        bAssignedLang = true;
                        break;
                    }
                }
            }

            if (!bAssignedLang)
            {
                string sDefaultLanguage = Settings.DefaultLanguage;
                if (!string.IsNullOrEmpty(sDefaultLanguage))
                {
                    bAssignedLang = SetSessionLang(sDefaultLanguage);
                }
            }

            if (!bAssignedLang)
            {
                // Last resort; if en-US is not among Global.AvailableLanguages nothing is assigned
                // and the session language stays empty.
                SetSessionLang("en-US");
            }
        }

        private static bool SetSessionLang(string sLang)
        {
            bool bIsAssigned = false;
            var lstLangs = new System.Collections.Generic.List<string>(Global.AvailableLanguages);
            // The match ignores case, but the list's own spelling is stored, so "EN-us" is saved
            // as "en-US" when the list holds that entry.
            string sValidLang = lstLangs.Find(s => String.Compare(sLang, s, true) == 0);

            if (!string.IsNullOrEmpty(sValidLang))
            {
                Globals.Environment.Session.UserLanguage = sValidLang;
                bIsAssigned = true;
            }

            return bIsAssigned;
        }

        #endregion

        #endregion
    }
}
