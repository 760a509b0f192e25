using System.Configuration;
using System.Web.Mvc;
using DG.Common.Utils.Encryption;
using DG.DB;
using DG.Exceptions;

namespace DaltaVik.CustomerUI.Controllers
{
    /// <summary>
    /// The portal controllers' base: each action's connection to the company database, and
    /// the ASP.NET session values the pages share.
    /// </summary>
    public class DGBaseController : Controller
    {
        /// <summary>
        /// Opens this request's connection (web.config DatabaseServer, DatabaseName,
        /// DatabaseUser and the encrypted DatabasePassword) and, once per ASP.NET session, puts
        /// the home currency and the DeskTech licence into the session.
        /// </summary>
        protected void InitConnection()
        {
            Connection.OpenConnection(ConfigurationManager.AppSettings["DatabaseServer"], ConfigurationManager.AppSettings["DatabaseName"],
                ConfigurationManager.AppSettings["DatabaseUser"],
                new RijndaelHelper("enmParameterType.passwordenc").Decrypt(ConfigurationManager.AppSettings["DatabasePassword"]), "DaltaVikCustomerUI");
            if (!IsKeyInSession("MultiCurrencyEnabled"))
            {
                PutSessionDefaults();
            }
        }

        private void PutSessionDefaults()
        {
            SQLString sql = new SQLString("EXEC einfo_Profile_GetCurrencyData [@CurrencyID]");
            sql.addID("@CurrencyID", 0);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            foreach (string sPrefix in new[] { "Default", "Home" })
            {
                PutKeyInSession(sPrefix + "CurrencyID", rs.NZFieldValueInt("CurrencyID"));
                PutKeyInSession(sPrefix + "Currency", rs.NZFieldValueString("Currency"));
                PutKeyInSession(sPrefix + "CurrencySymbol", rs.NZFieldValueString("Symbol"));
                PutKeyInSession(sPrefix + "CurrencyExchangeRate", rs.NZFieldValueDouble("ExchangeRate"));
                PutKeyInSession(sPrefix + "CurrencyMinorUnits", rs.NZFieldValueInt("MinorUnits"));
            }
            PutKeyInSession("CurrentCurrencyID", rs.NZFieldValueInt("CurrencyID"));
            PutKeyInSession("CurrentCurrencySymbol", rs.NZFieldValueString("Symbol"));
            PutKeyInSession("CurrentCurrencyMinorUnits", rs.NZFieldValueInt("MinorUnits"));
            Connection.CloseResults(rs);
            bool bDeskTech = true;
            try
            {
                Globals.Environment.CheckLicense(DG.LM.Features.DG_DESKTECH);
            }
            catch (LicenseException)
            {
                bDeskTech = false;
            }
            PutKeyInSession("DeskTechIsLicensed", bDeskTech);
            PutKeyInSession("MultiCurrencyEnabled", Globals.Configuration.GetOptionBool("MultiCurrencyEnabled"));
        }

        /// <summary>
        /// Connects for an action that works in the signed-in e-info session (einfo.DBSession);
        /// reading the session's values throws when there is none.
        /// </summary>
        protected void InitLegacyEInfoState()
        {
            InitConnection();
        }

        /// <summary>
        /// Ends the action's own use of the connection. The connection itself stays open: the code
        /// after the action's finally and the view it renders read through it; it is closed once
        /// the request's result has been written (OnResultExecuted).
        /// </summary>
        protected void ClearLegacyEInfoState()
        {
        }

        protected override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            base.OnResultExecuted(filterContext);
            if (!filterContext.IsChildAction)
            {
                Connection.CloseConnection();
            }
        }

        protected bool IsKeyInSession(string sKey)
        {
            return System.Web.HttpContext.Current.Session[sKey] != null;
        }

        protected static void PutKeyInSession(string sKey, object oValue)
        {
            System.Web.HttpContext.Current.Session[sKey] = oValue;
        }

        /// <summary>
        /// Null when the key is not in the session.
        /// </summary>
        protected static object GetKeyFromSession(string sKey)
        {
            return System.Web.HttpContext.Current.Session[sKey];
        }
    }
}
