/*
 * Serves the customer portal's sign-in, sign-up, password recovery, dashboard and
 * location-switching pages on top of the einfo and DG.DB layers. The Login GET sets the UI
 * language and currency display before rendering. The Login POST turns each
 * einfo.Contact.LoginResult either into a forms-auth cookie plus a redirect, or into a model error
 * and a re-rendered view. Dashboard pieces share one shape: a Load* action wraps
 * InitLegacyEInfoState and ClearLegacyEInfoState around a rights check and a Get* helper. That
 * helper runs one stored procedure and copies its counts, formatted with N0, into a small model
 * returned as JSON. Session keys, Globals.Environment.Session and Globals.Configuration options
 * such as CanAccessSearchOption are the shared state that links these actions across requests.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using einfo;
using DG.DB;
using DG;
using DaltaVik.CustomerUI.Domain;
using DaltaVik.CustomerUI.Resources;
using DaltaVik.CustomerUI.Models;

namespace DaltaVik.CustomerUI.Controllers
{
    /// <summary>
    /// Every action that uses legacy einfo state calls ClearLegacyEInfoState in a finally block, so
    /// that state is cleared even when the action returns a redirect or null from inside the try.
    /// </summary>
    public class GatewayController : DGBaseController
    {
        //
        // GET: /Gateway/
        [AllowAnonymous]
        public ActionResult Login(string returnURL)
        {
          
            // A failed connection does not stop the page. The catch seeds the three session keys
            // the view reads below, but only where they are absent, so values already loaded by an
            // earlier request are kept. The exception text is then shown as a form-level error.
            try
            {
                InitConnection();
            }
            catch (Exception ex)
            {
                //hardcoding this until intially connection is succcessful here or inside einfo during login process.
                if (!IsKeyInSession("DefaultCurrencySymbol")) PutKeyInSession("DefaultCurrencySymbol", "$");
                if (!IsKeyInSession("DefaultCurrencyMinorUnits")) PutKeyInSession("DefaultCurrencyMinorUnits", 2);
                if (!IsKeyInSession("DeskTechIsLicensed")) PutKeyInSession("DeskTechIsLicensed", false);
                ModelState.AddModelError("", ex.Message);
            }
            //set the UI language if language selection is available
            SetUILanguage(Request.UserLanguages);
            // The unboxing casts here and in the ViewBag lines require the session keys to hold a
            // string, an int and a bool. On the failure path the catch above guarantees that;
            // otherwise the keys must already be in the session.
            DGUtils.SetCurrencySymbol((string)GetKeyFromSession("DefaultCurrencySymbol"), (int)GetKeyFromSession("DefaultCurrencyMinorUnits"));
            ViewBag.ReturnUrl = returnURL;
            ViewBag.Title = ResStrings.LOG_IN;
            // An empty SiteHTMLPage option falls back to the blank page; the POST Login and Index
            // apply the same rule.
            ViewBag.PagePath = Globals.Configuration.GetOption("SiteHTMLPage");
            if (string.IsNullOrEmpty(ViewBag.PagePath))
                ViewBag.PagePath = "~/Content/HTML/Blank.html";

            ViewBag.DeskTechIsEnabled = (bool)GetKeyFromSession("DeskTechIsLicensed");
            ViewBag.Symbol = (string)GetKeyFromSession("DefaultCurrencySymbol");
            ViewBag.Decimals = (int)GetKeyFromSession("DefaultCurrencyMinorUnits");
            // A fresh LoginModel means the form starts empty; only ReturnUrl carries over from the
            // query string to the POST.
            return View(new LoginModel());
        }

        /// <summary>
        /// Picks one culture code and stores it in Session.UserLanguage. With
        /// EnableLanguageSwitching set to "1" the browser is ignored and the site default is used.
        /// Otherwise the browser's preference list is searched for a culture einfo supports, and
        /// with no list at all the result is en-US.
        /// </summary>
        public void SetUILanguage(string[] browswerLangs)
        {
            string browserLang = string.Empty;
            string currentUserLanguage = string.Empty;
            string tempLang = string.Empty;
            bool supportedLanguageIsAvail = false;

            // The supported-culture table must be filled before the browser loop below looks codes
            // up in _EInfoSpecificAvailableCultures.
            Globals.Environment.Session.SetEinfoSupportedLanguageCultures();

            if (Globals.Configuration.GetOption("EnableLanguageSwitching") == "1")
            {
                var siteDefaultLangCode = Globals.Configuration.GetOption("DefaultLanguage");
                // The code is taken from between the first '(' and the first ')', so a
                // DefaultLanguage of "English (en-GB)" yields "en-GB". A value without both
                // brackets falls back to en-US.
                if(siteDefaultLangCode.Contains("(") && siteDefaultLangCode.Contains(")"))
                {
                    var lastIndex = siteDefaultLangCode.IndexOf(')');
                    var startIndex = siteDefaultLangCode.IndexOf('(') + 1;
                    currentUserLanguage = siteDefaultLangCode.Substring(startIndex, lastIndex - startIndex);
                }
                else
                {
                    currentUserLanguage = "en-US";
                }
            }
            else if (browswerLangs != null && browswerLangs.Length > 0)
            {
                for (int i = 0; i < browswerLangs.Length; i++)
                {
                    browserLang = browswerLangs[i];
                    // Browser entries may carry a quality suffix: "fr-CA;q=0.8" becomes "fr-CA",
                    // and tempLang keeps its first two letters, "fr".
                    currentUserLanguage = (browserLang.Contains(";")) ? browserLang.Substring(0, browserLang.IndexOf(";", StringComparison.InvariantCultureIgnoreCase)) : browserLang;
                    tempLang = currentUserLanguage.Length > 2 ? currentUserLanguage.Substring(0, 2) : currentUserLanguage;

                    bool generalLanguageIsAvail = Globals.Environment.Session._EInfoSpecificAvailableCultures.ContainsKey(tempLang);
                    supportedLanguageIsAvail = Globals.Environment.Session._EInfoSpecificAvailableCultures.ContainsKey(currentUserLanguage);
                    // The loop stops at the first entry whose full code or two-letter prefix is
                    // supported; if none matches, the variables keep the values from the last
                    // entry.
                    if (generalLanguageIsAvail | supportedLanguageIsAvail)
                    {
                        break;
                    }
                }
                // The full regional code is kept only when it is supported exactly or starts with
                // "es"; otherwise the two-letter code is used. Example: "fr-CA" with only "fr"
                // available gives "fr", while "es-MX" stays "es-MX" either way.
                currentUserLanguage = (supportedLanguageIsAvail || currentUserLanguage.StartsWith("es")) ? currentUserLanguage : tempLang;
            }
            else
            {
                currentUserLanguage = "en-US";
            }
            Globals.Environment.Session.UserLanguage = currentUserLanguage;
        }



        /// <summary>
        /// Every branch that does not return a redirect leaves the switch and re-renders the login
        /// view with the same model. The user name therefore stays filled in and the ModelState
        /// errors are shown.
        /// </summary>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult Login(LoginModel model, string returnUrl)
        {
            einfo.Contact.LoginResult loginResult;
            try
            {
                InitConnection();
                // Environment.Init is given a new Page instance before the license check and login
                // run against it.
                Globals.Environment.Init(new System.Web.UI.Page());
                Response.ExpiresAbsolute = DateTime.Now.Date.AddDays(-1);
                // Expires = 0 together with an absolute expiry of yesterday marks the response as
                // already stale, so the browser does not serve the posted login page from its
                // cache.
                Response.Expires = 0;
                // CheckLicense runs before the credentials are checked. A
                // DG.Exceptions.LicenseException from it skips the login entirely and is handled
                // by the first catch.
                Globals.Environment.CheckLicense();

                loginResult = einfo.Contact.Login(model.UserName, model.Password);

                switch (loginResult)
                {
                    case einfo.Contact.LoginResult.AccountAboutToBeLocked:
                        ModelState.AddModelError("", ResErrors.ACCOUNT_LOCK_WARNING);
                        break;
                    case einfo.Contact.LoginResult.AccountJustLocked:
                        // A freshly locked account gets a temporary password emailed to it. The
                        // explanatory error is added only when that call returns true; otherwise
                        // the view re-renders with no message from this branch.
                        if (einfo.Contact.GenerateTemporaryPasswordForLockedAccountAndSendEmail(
                            model.UserName, 
                            ResErrors.ACCOUNT_LOCKED_STRING, 
                            ResStrings.TEMPORARY_PASSWORD_MESSAGE,
                            ResStrings.RESET_PASSWORD_MESSAGE,
                            ResStrings.NEW_PASSWORD_MESSAGE,
                            ResStrings.TEMPORARY_PASSWORD_SUBJECT))
                        {
                            ModelState.AddModelError("", ResErrors.ACCOUNT_LOCKED_WITH_EMAIL_SEND_MESSAGE);
                        }
                        
                        break;
                    case einfo.Contact.LoginResult.AccountJustUnlocked:
                        ModelState.AddModelError("", ResErrors.ACCOUNT_LOCKED_MESSAGE);
                        break;
                    case einfo.Contact.LoginResult.AccountLocked:
                        // An already locked account leaves the login page for the shared Error
                        // action with fixed error and severity codes.
                        return RedirectToAction("Error", "Gateway", new { errorCode = 11, severityCode = 2 });
                    case einfo.Contact.LoginResult.Active:
                        // The second argument makes the forms-auth cookie persistent, and Active
                        // is also written into the einfo DB session.
                        FormsAuthentication.SetAuthCookie(model.UserName, true);
                        einfo.DBSession.Set("Active", "1");
                        // Only a local return URL that contains InboxDirect?Comp= is honoured.
                        // IsLocalUrl is checked first, so Contains runs only when it passed. Every
                        // other user lands on the Location page with actionID 1.
                        if (Url.IsLocalUrl(returnUrl) && returnUrl.Contains("InboxDirect?Comp="))
                        {
                            return Redirect(returnUrl);
                        }
                        return RedirectToAction("Location", "Gateway", new { actionID = 1 });
                    case einfo.Contact.LoginResult.NotActivated:
                        ModelState.AddModelError("", ResErrors.SYSTEM_NOT_ENABLED);
                        break;
                    case einfo.Contact.LoginResult.NotVerifiedPassword:
                        // A NotVerifiedPassword result gets a second chance through the legacy
                        // credential check. That check can rewrite pwdEncFromLegacyLogin through
                        // its ref parameter and hands back the contact ID.
                        int ContactIDFromLegacyLogin = 0;
                        string pwdEncFromLegacyLogin = model.Password;
                        if (einfo.Contact.ValidateLoginCredentialLegacy(model.UserName, ref pwdEncFromLegacyLogin, out ContactIDFromLegacyLogin))
                        {
                            // The order is clean, then establish, then set. The values UpgradeTo80
                            // reads are written only after a session exists for this client
                            // address and contact.
                            einfo.DBSession.CleanSessions();
                            einfo.DBSession.Establish(System.Web.HttpContext.Current.Request.UserHostAddress, ContactIDFromLegacyLogin.ToString());
                            einfo.DBSession.Set("CustomerID", ContactIDFromLegacyLogin.ToString());
                            einfo.DBSession.Set("LEGACYPWDENC", pwdEncFromLegacyLogin);
                            einfo.DBSession.Set("LEGACYPWD", model.Password);
                            return RedirectToAction("UpgradeTo80", "UserManagement");
                        }
                        else
                            ModelState.AddModelError("", ResErrors.USERNAME_PASSWORD_INCORRECT_MSG);

                        break;
                    case einfo.Contact.LoginResult.Terminated:
                        ModelState.AddModelError("", ResErrors.USERNAME_PASSWORD_INCORRECT_MSG);
                        break;
                    case einfo.Contact.LoginResult.Unusable:
                        // Unusable still signs the user in, but unlike Active it accepts any local
                        // return URL and otherwise goes to the dashboard Index.
                        FormsAuthentication.SetAuthCookie(model.UserName, true);
                        einfo.DBSession.Set("Active", "1");
                        if (Url.IsLocalUrl(returnUrl))
                        {
                            return Redirect(returnUrl);
                        }
                        return RedirectToAction("Index", "Gateway");
                    // PasswordExpired and PendingApproval share one path that signs the user in
                    // and sends them to UserProfile for the ContactID the einfo session holds.
                    case einfo.Contact.LoginResult.PasswordExpired:
                    case einfo.Contact.LoginResult.PendingApproval:
                        FormsAuthentication.SetAuthCookie(model.UserName, true);
                        einfo.DBSession.Set("Active", "1");
                        string inboxComp = "";
                        if (Url.IsLocalUrl(returnUrl) && returnUrl.Contains("InboxDirect?Comp="))
                        {
                            // With an InboxDirect return URL the result is forced to
                            // PendingApproval, so IsPasswordExpired below becomes false. inboxComp
                            // keeps everything after the first '=': "/Service/InboxDirect?Comp=42"
                            // gives "42".
                            loginResult = einfo.Contact.LoginResult.PendingApproval;
                            inboxComp = returnUrl.Substring(returnUrl.IndexOf("=")+1);
                        }
                        // TempData carries the typed password over to the UserProfile request that
                        // this redirect triggers.
                        TempData["password"] = model.Password;
                        // int.Parse throws if the einfo session has no numeric ContactID; that
                        // exception lands in the general catch and becomes UNKNOWN_ERROR_MSG.
                        return RedirectToAction("UserProfile", "UserManagement", new
                        {
                            id = int.Parse(einfo.DBSession.Get("ContactID")),
                            IsPasswordExpired = loginResult == einfo.Contact.LoginResult.PasswordExpired,
                            InboxComp = inboxComp
                        });
                    // Terminated and any result not listed get the same generic wrong-credentials
                    // message.
                    default:
                        ModelState.AddModelError("", ResErrors.USERNAME_PASSWORD_INCORRECT_MSG);
                        break;
                }
            }
            catch (DG.Exceptions.LicenseException lexc)
            {
                // The raw license message is shown only to local requests; remote users see the
                // generic server-unavailable text.
                if (einfo.Utils.IsLocalRequest)
                    ModelState.AddModelError("", lexc.Message);
                else
                    ModelState.AddModelError("", ResErrors.THE_SERVER_IS_UNAVAILABLE_AT_THIS_TIME);
            }
            catch (Exception)
            {
                // Any other failure, including one from InitConnection or from building the
                // redirects, is reduced to the unknown-error message.
                ModelState.AddModelError("", ResErrors.UNKNOWN_ERROR_MSG);
            }

            ViewBag.ReturnUrl = returnUrl;
            ViewBag.Title = ResStrings.LOG_IN;
            ViewBag.PagePath = Globals.Configuration.GetOption("SiteHTMLPage");
            if (string.IsNullOrEmpty(ViewBag.PagePath))
                ViewBag.PagePath = "~/Content/HTML/Blank.html";
            // These are the same session casts as in the GET action. Here they require the keys to
            // be set already, since this action has no seeding fallback.
            ViewBag.DeskTechIsEnabled = (bool)GetKeyFromSession("DeskTechIsLicensed");
            ViewBag.Symbol = (string)GetKeyFromSession("DefaultCurrencySymbol");
            ViewBag.Decimals = (int)GetKeyFromSession("DefaultCurrencyMinorUnits");
            return View(model);
        }

        /// <summary>
        /// Removes the forms-auth ticket and returns to Login; the einfo DB session is not touched
        /// here.
        /// </summary>
        public ActionResult LogOff()
        {
            FormsAuthentication.SignOut();
            return RedirectToAction("Login", "Gateway");
        }

        //
        // GET: /Gateway/
        [Authorize]
        public ActionResult Index(bool showmsg = false)
        {
            // The User model is created outside the try so the final View call can use it. Load
            // and LoadPageValues fill it from the current contact and the DeskTech licence flag.
            User userModel = new User();
            try
            {
                InitLegacyEInfoState();

                // Bit mask 2 is tested against the contact's WebFeatures in MasterModeSettingIsOff
                // when deciding whether to show the master-mode sales-order notice.
                int showMsgMasterModeSO = 2;

                userModel.showMsg = showmsg;
                userModel.Load(Globals.Environment.Session.ContactID);
                userModel.LoadPageValues((bool)GetKeyFromSession("DeskTechIsLicensed"));

                ViewBag.HasAccountsRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS);
                ViewBag.HasSalesRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SALES);
                // ViewBag.HasSalesRights is dynamic but holds the bool just assigned, so it binds
                // to the bool parameter.
                ViewBag.ShowMasterModeNoSOMessage = MasterModeSettingIsOff(showMsgMasterModeSO, ViewBag.HasSalesRights, "AllowMasterModeSalesOrderCreation");
                ViewBag.HasServiceRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE);
                ViewBag.HasMetersRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.METERS);
                ViewBag.HasManageUsersRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.USERMANAGER);
                var HasEquipSearchRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
                ViewBag.HasEquipmentRights = HasEquipSearchRights;
                ViewBag.HasServiceHistoryRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICEHIST);
                ViewBag.DeskTechIsEnabled = (bool)GetKeyFromSession("DeskTechIsLicensed");
                ViewBag.PagePath = Globals.Configuration.GetOption("SiteHTMLPage");
                if (string.IsNullOrEmpty(ViewBag.PagePath))
                    ViewBag.PagePath = "~/Content/HTML/Blank.html";
                // Equals(1) compares with a boxed int. The disclaimer therefore shows only when
                // multi-currency is on and the session currency ID is anything other than the int
                // 1.
                ViewBag.DisplayDisclaimer = (bool)GetKeyFromSession("MultiCurrencyEnabled") && !System.Web.HttpContext.Current.Session["CurrentCurrencyID"].Equals(1);
                // The equipment right is stored as a "true"/"false" option, which Location later
                // reads back with bool.Parse.
                Globals.Configuration.SetOption("CanAccessSearchOption", HasEquipSearchRights ? "true" : "false", false);
            }
            catch (System.ApplicationException)
            {
                // An ApplicationException here ends the sign-in altogether, rather than showing
                // the Error page the dashboard loaders use.
                FormsAuthentication.SignOut();
                return RedirectToAction("Login", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            

            return View(userModel);
        }

        /// <summary>
        /// Returns true only when all of these hold: the session is in master mode, the caller
        /// lacks the right in StateOfSetting, the option named by RegistryKey equals "0", and every
        /// bit of Setting is set in this customer and contact's stored WebFeatures. Example with
        /// Setting 2: WebFeatures 6 gives 6 &amp; 2 = 2, so it can be true; WebFeatures 5 gives 0,
        /// so false.
        /// </summary>
        private bool MasterModeSettingIsOff(int Setting, bool StateOfSetting, string RegistryKey)
        {
            int _iCustomerID = Globals.Environment.Session.CustomerID;
            int _iContactID = Globals.Environment.Session.ContactID;
            int masterModeCustomerSetting = 0;
            bool masterModeCustomerSettingIsOff = false;
            if (Globals.Environment.Session.IsMasterMode && !StateOfSetting)
            {
                // The filter is built from the session's two int IDs, so it selects the
                // ARCustomerContact row for this customer and contact.
                masterModeCustomerSetting = DG.DB.Connection.GetSingleDBValueInt("WebFeatures", "ARCustomerContact", "CustomerID = " + _iCustomerID.ToString() + " AND ContactID = " + _iContactID.ToString());
                masterModeCustomerSettingIsOff = Globals.Configuration.GetOption(RegistryKey).Equals("0") && (masterModeCustomerSetting & Setting) == Setting;
            }

            return masterModeCustomerSettingIsOff;
        }

        /// <summary>
        /// Returning null from an MVC action produces an empty response, which is what a caller
        /// without the ACCOUNTS right receives.
        /// </summary>
        public ActionResult LoadAccountSummaryAndInvoices()
        {
            AccountSummaryAndInvoicesValues modelValue;
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS))
                    return null;

                modelValue = GetAccountandInvoiceData();

            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                // Failures go to SuppressError and become a redirect to Error with the
                // UnknownException and Warning codes; the other dashboard loaders repeat this.
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(modelValue, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Runs Web_CustomerAcctSummary for the session customer and reads a single row. The result
        /// set is closed before the second command runs.
        /// </summary>
        public AccountSummaryAndInvoicesValues GetAccountandInvoiceData()
        {
            AccountSummaryAndInvoicesValues modelValue = new AccountSummaryAndInvoicesValues();
            SQLString sql = new SQLString();
            sql.Append("EXEC Web_CustomerAcctSummary [@CustomerID]");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            Results rs;
            DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
            // AdjustCurrency is called with the row's currency before any FormatValue call, and
            // each FormatValue also receives that CurrencyID.
            DGUtils.AdjustCurrency(rs.NZFieldValueInt("CurrencyID"));
            modelValue.CurrentBalance = DGUtils.FormatValue(rs.NZFieldValueDouble("CurrentBalance"), "N2", rs.NZFieldValueInt("CurrencyID"));
            double CreditValue = rs.NZFieldValueDouble("CreditLimit");
            
            // A CreditLimit of -1 is shown as the NO_LIMIT text instead of a number.
            modelValue.CreditLimit = (CreditValue == -1)? ResStrings.NO_LIMIT : DGUtils.FormatValue(CreditValue, "N2", rs.NZFieldValueInt("CurrencyID"));
            // A true AccountStat shows HOLD; anything else shows ACTIVE.
            modelValue.AccountStatus = rs.NZFieldValueBool("AccountStat") ? ResStrings.HOLD : ResStrings.ACTIVE;
            // N0 formats counts with group separators and no decimals, so 1234 becomes "1,234"
            // under en-US.
            modelValue.Invoices = rs.NZFieldValueInt("Invoices30").ToString("N0");
            modelValue.InvoiceHistory = rs.NZFieldValueInt("InvoiceHistory").ToString("N0");
            DG.DB.Connection.CloseResults(rs);
            Command unschCommand = new Command();
            unschCommand.SetProcedure("Web_ARUnscheduledInvoiceExists");
            unschCommand.AddInt("@CustomerID", Globals.Environment.Session.CustomerID);
            // @Exists is an output parameter seeded with the model's current value; the value the
            // procedure writes is read back after ExecuteCommand.
            unschCommand.AddBool("@Exists", modelValue.HasUnscheduledInvoices, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(unschCommand);
            modelValue.HasUnscheduledInvoices = unschCommand.ParameterBool("@Exists");

            // HasVaultProvider tells the client whether a card vault provider is configured.
            modelValue.HasVaultProvider = Globals.Configuration.Settings.CCVaultProviderIsSet;

            return modelValue;
        }

        /// <summary>
        /// Same shape as the account loader, gated on the METERS right.
        /// </summary>
        public ActionResult LoadMeterSummary()
        {
            MeterSummaryValues modelValue;
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.METERS))
                    return null;

                modelValue = GetMeterData();
            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            

            return Json(modelValue, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// MasterCustomerID is passed alongside CustomerID, and the two literal arguments are fixed
        /// for this call. Only the two counts in the first row are read.
        /// </summary>
        public MeterSummaryValues GetMeterData()
        {
            MeterSummaryValues modelValue = new MeterSummaryValues();
            SQLString sql = new SQLString();
            sql.Append("EXEC Web_GetMeterInfo [@CustomerID], [@MasterID], 1, ''");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            sql.addInt("@MasterID", Globals.Environment.Session.MasterCustomerID);
            Results rs;
            DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
            modelValue.MetersDue = rs.NZFieldValueInt("MetersDue").ToString("N0");
            modelValue.MetersAll = rs.NZFieldValueInt("MetersAll").ToString("N0");
            DG.DB.Connection.CloseResults(rs);
            return modelValue;
        }

        /// <summary>
        /// Same shape as the other loaders, gated on the EQUIPMENT right.
        /// </summary>
        public ActionResult LoadEquipmentSummary()
        {
            EquipmentSummaryValues modelValue;
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT))
                    return null;

                modelValue = GetEquipmentData();
            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            

            return Json(modelValue, JsonRequestBehavior.AllowGet);
        }

        public EquipmentSummaryValues GetEquipmentData()
        {
            EquipmentSummaryValues modelValue = new EquipmentSummaryValues();
            SQLString sql = new SQLString();
            sql.Append("EXEC Web_CustomerEquipmentSummary [@CustomerID], [@MasterID]");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            sql.addInt("@MasterID", Globals.Environment.Session.MasterCustomerID);
            Results rs;
            DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
            modelValue.OnRecord = rs.NZFieldValueInt("Total").ToString("N0");
            modelValue.OnContract = rs.NZFieldValueInt("OnContract").ToString("N0");
            modelValue.OffContract = rs.NZFieldValueInt("OffContract").ToString("N0");
            DG.DB.Connection.CloseResults(rs);
            // ShowEquipmentMove comes from configuration, not from the procedure, and travels with
            // the counts to the client.
            modelValue.ShowEquipmentMove = Globals.Configuration.GetOptionBool("EQ_ShowEquipmentMove");
            return modelValue;
        }

        /// <summary>
        /// Same shape as the other loaders, gated on the SALES right.
        /// </summary>
        public ActionResult LoadSalesOrdersSummary()
        {
            SalesOrdersSummaryValues modelValue;
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SALES))
                    return null;

                modelValue = GetSalesOrderData();


            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(modelValue, JsonRequestBehavior.AllowGet);
        }

        public SalesOrdersSummaryValues GetSalesOrderData()
        {
            SalesOrdersSummaryValues modelValue = new SalesOrdersSummaryValues();
            // The allowed order-types option is cut to at most 255 characters before it becomes
            // the @OrderTypes parameter.
            string salesOrderDisplayTypes = Globals.Environment.TrimStringToLength(Globals.Configuration.GetOption("SaleOrdersAllowedShow"), 255);
            SQLString sql = new SQLString();
            sql.Append("EXEC Web_CustomerOrderSummary [@CustomerID], [@OrderTypes], [@IsMasterMode]");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            sql.addString("@OrderTypes", salesOrderDisplayTypes);
            sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
            Results rs;
            DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
            // The first five fields are item-state counts and the last three are order counts, all
            // read from the one returned row.
            modelValue.NewItems = rs.NZFieldValueInt("New").ToString("N0");
            modelValue.PickedItems = rs.NZFieldValueInt("Picked").ToString("N0");
            modelValue.ShippedItems = rs.NZFieldValueInt("Shipped").ToString("N0");
            modelValue.BackOrderedItems = rs.NZFieldValueInt("Backordered").ToString("N0");
            modelValue.CanceledItems = rs.NZFieldValueInt("Canceled").ToString("N0");
            modelValue.NewlySubmittedOrders = rs.NZFieldValueInt("NewOrders").ToString("N0");
            modelValue.RecentOrders = rs.NZFieldValueInt("OrdersLast30").ToString("N0");
            modelValue.AllOrders = rs.NZFieldValueInt("OrdersHistory").ToString("N0");
            DG.DB.Connection.CloseResults(rs);
            return modelValue;
        }

        /// <summary>
        /// Same shape as the other loaders, gated on the SERVICE right.
        /// </summary>
        public ActionResult LoadServiceCallsSummary()
        {
            ServiceCallsSummaryValues modelValue;
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE))
                    return null;

                modelValue = GetServiceCallsData();

            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(modelValue, JsonRequestBehavior.AllowGet);
        }

        public ServiceCallsSummaryValues GetServiceCallsData()
        {
            ServiceCallsSummaryValues modelValue = new ServiceCallsSummaryValues();
            // The three display options are sent to the procedure and also echoed in the model, so
            // the client knows which counts apply.
            bool showOnHoldCalls = Globals.Configuration.GetOptionBool("SC_CallsOnHoldShow");
            bool showClearedCalls = Globals.Configuration.GetOptionBool("SC_CallsClearedShow");
            bool showInvoicedCalls = Globals.Configuration.GetOptionBool("SC_CallsInvoicedShow");
            // The SERVICEHIST right becomes 0 or 1 for @EnableServiceHistory. ShowCallHistory at
            // the end is derived from this same value, so the two always agree.
            int enableServiceHistory = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICEHIST) ? 1 : 0;
            SQLString sql = new SQLString();
            sql.Append("EXEC Web_CustomerServiceSummary [@CustomerID], [@IsMasterMode], [@ShowOnHold], [@ShowCleared], [@ShowInvoiced], [@EnableServiceHistory]");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
            sql.addBool("@ShowOnHold", showOnHoldCalls);
            sql.addBool("@ShowCleared", showClearedCalls);
            sql.addBool("@ShowInvoiced", showInvoicedCalls);
            sql.addInt("@EnableServiceHistory", enableServiceHistory);
            Results rs;
            DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
            modelValue.PendingCalls = rs.NZFieldValueInt("Pending").ToString("N0");
            modelValue.ScheduledCalls = rs.NZFieldValueInt("Scheduled").ToString("N0");
            modelValue.DispatchedCalls = rs.NZFieldValueInt("Dispatched").ToString("N0");
            modelValue.OnHoldCalls = rs.NZFieldValueInt("OnHold").ToString("N0");
            modelValue.ClearedCalls = rs.NZFieldValueInt("Cleared").ToString("N0");
            modelValue.InvoicedCalls = rs.NZFieldValueInt("Invoiced").ToString("N0");
            modelValue.CallHistory = rs.NZFieldValueInt("TotalCalls").ToString("N0");
            DG.DB.Connection.CloseResults(rs);
            modelValue.ShowClearedCalls = showClearedCalls;
            modelValue.ShowInvoicedCalls = showInvoicedCalls;
            modelValue.ShowOnHoldCalls = showOnHoldCalls;
            modelValue.ShowCallHistory = enableServiceHistory == 1;
            return modelValue;
        }

        
        /// <summary>
        /// Uses the EQUIPMENT right, the same one as LoadEquipmentSummary.
        /// </summary>
        public ActionResult LoadEquipmentMoveOrdersSummary()
        {
            EquipmentMoveOrdersSummaryValues modelValue;
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT))
                    return null;

                modelValue = GetEquipmentMoveData();
                
            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(modelValue, JsonRequestBehavior.AllowGet);
        }

        public EquipmentMoveOrdersSummaryValues GetEquipmentMoveData()
        {
            EquipmentMoveOrdersSummaryValues modelValue = new EquipmentMoveOrdersSummaryValues();
            SQLString sql = new SQLString();
            sql.Append("EXEC einfo_AssetMngmt_GetEquipmentMove_Count [@CustomerID], [@ShowAllOrders]");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            // @ShowAllOrders is false, and OpenMoves is read from the procedure's Rows column.
            sql.addBool("@ShowAllOrders", false);
            Results rs;
            DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
            modelValue.OpenMoves = rs.NZFieldValueInt("Rows").ToString("N0");
            DG.DB.Connection.CloseResults(rs);
            return modelValue;
        }

        /// <summary>
        /// There are two gates: the DeskTechIsLicensed session flag must be true, and the user must
        /// hold the SERVICE right. Failing either gives an empty response.
        /// </summary>
        public ActionResult LoadUnreadMessageSummary()
        {
            Notification notification;

            try
            {
                InitLegacyEInfoState();

                if (!(bool)GetKeyFromSession("DeskTechIsLicensed"))
                    return null;
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE))
                    return null;
                notification = GetUnreadMsgCount();
            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        public Notification GetUnreadMsgCount()
        {
            Notification notification = new Notification();
            ServiceController svcCtrl = new ServiceController();
            SQLString sql = new SQLString();
            sql.Append("EXEC einfo_Notification_GetUnreadMsgCount [@CustomerID], [@UserID], [@IsMasterMode], [@CallStatusIncludes]");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            sql.addInt("@UserID", Globals.Environment.Session.ContactID);
            sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
            // The call-status filter is the string ServiceController.SetInboxState returns, so the
            // unread count uses that controller's filter.
            sql.addString("@CallStatusIncludes", svcCtrl.SetInboxState());
            Results rs;
            DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
            notification.UnreadMessages = rs.NZFieldValueInt("UnreadMessages").ToString("N0");
            DG.DB.Connection.CloseResults(rs);
            return notification;
        }

        /// <summary>
        /// The nested conditions return null only when the user lacks ACCOUNTS and also lacks
        /// either USERMANAGER or a configured vault provider. Example: USERMANAGER with a vault
        /// passes without ACCOUNTS, and ACCOUNTS alone always passes.
        /// </summary>
        public ActionResult LoadPaymentMethodAndUsersSummary()
        {
            
            AccountPaymentUsersValues paymentUsers;
            try
            {
                InitLegacyEInfoState();
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.USERMANAGER) || !Globals.Configuration.Settings.CCVaultProviderIsSet)
                    if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS))
                        return null;

                paymentUsers = GetPaymentMethodUsersCount();


            }
            catch (System.ApplicationException)
            {
                // Unlike the other loaders, an ApplicationException here signs the user out and
                // redirects to Index.
                FormsAuthentication.SignOut();
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(paymentUsers, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Each count is filled only when its own condition holds; a field whose block is skipped
        /// keeps its default value.
        /// </summary>
        public AccountPaymentUsersValues GetPaymentMethodUsersCount()
        {
            AccountPaymentUsersValues paymentUsers = new AccountPaymentUsersValues();

            ServiceController svcCtrl = new ServiceController();
            SQLString sql = new SQLString();
            Results rs;
            if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS) && Globals.Configuration.Settings.CCVaultProviderIsSet)
            {
                sql.Append("EXEC einfo_Customer_PaymentMethodsCount [@CustomerID]");
                sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
                DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
                paymentUsers.PaymentMethods = rs.NZFieldValueInt("Count").ToString("N0");
                DG.DB.Connection.CloseResults(rs);
                // One SQLString serves both queries, so its text and parameters are cleared
                // between them. Otherwise the second Append would add to the first statement along
                // with the old parameters.
                sql.Reset();
                sql.ResetParams();
            }
            if (DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.USERMANAGER))
            {
                sql.Append("EXEC einfo_Users_GetManageableContactsCount [@ParentContactID], [@ContactIdToVerify]");
                // @ParentContactID goes through addID rather than addInt, and @ContactIdToVerify
                // is fixed at 0.
                sql.addID("@ParentContactID", Globals.Environment.Session.ContactID);
                sql.addInt("@ContactIdToVerify", 0);
                DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);
                paymentUsers.Users = rs.NZFieldValueInt("Count").ToString("N0");
                DG.DB.Connection.CloseResults(rs);
            }
            return paymentUsers;
        }

        /// <summary>
        /// Signup is turned away only when DisableImmediateSignup is on and SignupEnabled is off;
        /// any other combination shows the first signup view. SignupProcessing and SignupComplete
        /// repeat this gate.
        /// </summary>
        [AllowAnonymous]
        public ActionResult Signup()
        {
            if (Globals.Configuration.GetOptionBool("DisableImmediateSignup") && !Globals.Configuration.GetOptionBool("SignupEnabled"))
                return RedirectToAction("Login", "Gateway");

            ViewBag.Title = ResStrings.SIGNUP;
            return View("Signup1");
        }

        [AllowAnonymous]
        public ActionResult SignupProcessing(string ContactEmail, string FirstName, string LastName, string PhoneNumber, int TypeOptions, string CompanyNumber, string CompanyName, string CompanyAddress, string CompanyCity, string CompanyState, string CompanyZip, string Password)
        {
            if (Globals.Configuration.GetOptionBool("DisableImmediateSignup") && !Globals.Configuration.GetOptionBool("SignupEnabled"))
                return RedirectToAction("Login", "Gateway");

            // returnData is read in index pairs: 0 and 1 for the email check, 2 and 3 for customer
            // validation, 4 and 5 for account creation, 6 and 7 for password strength. Each pair
            // holds a "True"/"False" flag and a message, and unset slots serialize as null.
            string[] returnData = new string[8];
            int ContactSignupID = 0;
            DaltaVik.CustomerUI.Domain.Signup signup = new DaltaVik.CustomerUI.Domain.Signup();
            signup.CompanyNumber = CompanyNumber;
            signup.CompanyName = CompanyName;

            // All three checks run even after one fails, so the caller gets every error at once;
            // the account is created only if none of them set this flag.
            bool thereArePreviousErrors = false;

            try
            {
                InitConnection();
                // EmailUniqueCheck signals an address in use with InformationalException and can
                // set ContactSignupID through its ref parameter. Other exceptions, including any
                // from InitConnection, leave the action.
                Contact.EmailUniqueCheck(ContactEmail, FirstName, LastName, ref ContactSignupID);
                signup.ContactSignupID = ContactSignupID.ToString();
                returnData[0] = true.ToString();
                returnData[1] = "";
            }
            catch (DG.Exceptions.InformationalException)
            {
                returnData[0] = false.ToString();
                returnData[1] = string.Format(ResErrors.EMAIL_ADDRESS_IN_USE_WEB_ACCOUNT_NOT_VALID) + "\n\t" + ResErrors.EMAIL_IN_USE_EXTRA_HINT;
                thereArePreviousErrors = true;
            }

            try
            {
                // ValidateCustomerInfo takes every company field by ref, so the values copied into
                // signup later are the ones it leaves behind.
                int CustomerSignupID = einfo.WebUtils.ValidateCustomerInfo(ref CompanyNumber, ref CompanyName, ref CompanyAddress, ref CompanyCity, ref CompanyState, ref CompanyZip);

                // A positive ID means the company was matched. A non-positive ID is reported as an
                // address failure for TypeOptions 2 and as an invalid customer number for 1. For
                // any other TypeOptions, slots 2 and 3 stay null and no error is flagged.
                if (CustomerSignupID > 0)
                {
                    signup.CustomerSignupID = CustomerSignupID.ToString();
                    returnData[2] = true.ToString();
                    returnData[3] = "";
                }
                else if (CustomerSignupID <= 0 && TypeOptions == 2)
                {
                    returnData[2] = false.ToString();
                    returnData[3] = ResErrors.WE_COULD_NOT_VALIDATE_YOUR_ADDRESS_PLEASE_TRY_AGAIN_MSG;
                    thereArePreviousErrors = true;
                }
                else if (CustomerSignupID <= 0 && TypeOptions == 1)
                {
                    returnData[2] = false.ToString();
                    returnData[3] = string.Format(ResErrors.CUSTOMER_NUMBER_IS_NOT_VALID_MSG);
                    thereArePreviousErrors = true;
                }
            }
            catch (Exception)
            {
                returnData[2] = false.ToString();
                returnData[3] = ResErrors.UNKNOWN_ERROR_MSG;
                thereArePreviousErrors = true;
            }

            // Verify the password entered meets the password strenght rules.  If it doesn't add error to the return data
            if (!DaltaVik.CustomerUI.HtmlHelpers.PasswordStrengthHelper.IsPasswordAbideStrengthRule(Password))
            {
                // Slots 6 and 7 are set only on failure; a password that passes leaves them null.
                returnData[6] = false.ToString();
                returnData[7] = string.Format(ResErrors.PASSWORD_STRENGTH_ERROR);
                thereArePreviousErrors = true;
            }

            if (!thereArePreviousErrors)
            {
                try
                {
                    signup.Email = ContactEmail;
                    signup.FirstName = FirstName;
                    signup.LastName = LastName;
                    signup.Phone1 = PhoneNumber;
                    signup.Address = CompanyAddress;
                    signup.City = CompanyCity;
                    signup.State = CompanyState;
                    signup.Zip = CompanyZip;
                    signup.Password = Password;
                    signup.CompanyName = CompanyName;
                    signup.CompanyNumber = CompanyNumber;
                    // The first two strings SetUpNewAccount returns become the creation flag and
                    // message.
                    string[] myResults = signup.SetUpNewAccount();
                    returnData[4] = myResults[0];
                    returnData[5] = myResults[1];
                }
                catch (Exception)
                {
                    returnData[4] = false.ToString();
                    returnData[5] = ResErrors.UNKNOWN_ERROR_MSG;
                }
            }
            return Json(returnData, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Applies the same gate as Signup before showing the completion view.
        /// </summary>
        [AllowAnonymous]
        public ActionResult SignupComplete()
        {
            if (Globals.Configuration.GetOptionBool("DisableImmediateSignup") && !Globals.Configuration.GetOptionBool("SignupEnabled"))
                return RedirectToAction("Login", "Gateway");

            ViewBag.Title = ResStrings.SIGNUP_COMPLETE;
            return View("SignupComplete");
        }

        /// <summary>
        /// Builds the list of locations the contact may switch to. It also decides, from all their
        /// WebFeatures together, whether the equipment search is offered.
        /// </summary>
        public ActionResult Location()
        {
            LocationList locationList = new LocationList();
            try
            {
                InitLegacyEInfoState();

                SQLString sql = new SQLString();
                sql.Append("EXEC einfo_Contact_Location_List [@ContactID]");
                sql.addInt("@ContactID", Globals.Environment.Session.ContactID);
                Results rs;
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    bool hadCurrentLocation = false;
                    int combinedWebFeatures = 0;
                    while (rs.HasMoreRecords())
                    {
                        Location location = new Location();
                        location.CustomerID = rs.NZFieldValueInt("CustomerID");
                        location.Customer = rs.NZFieldValueString("CustomerName");
                        location.Display = rs.NZFieldValueString("Display");
                        location.CustomerNumber = rs.NZFieldValueString("CustomerNumber");
                        // A location is marked current only outside master mode and only when it
                        // is the session customer.
                        location.CurrentLocation = !Globals.Environment.Session.IsMasterMode && location.CustomerID == Globals.Environment.Session.CustomerID;
                        // WebFeatures of all rows are ORed together: rows with 2 and 5 give 7. Bit
                        // 1 of that union sets CanAccessSearchOption.
                        combinedWebFeatures = combinedWebFeatures | rs.NZFieldValueInt("WebFeatures");
                        if(location.CurrentLocation)
                        {
                            hadCurrentLocation = true;
                        }
                        locationList.Locations.Add(location);
                        rs.MoveNext();
                    }
                    DG.DB.Connection.CloseResults(rs);
                    Globals.Configuration.SetOption("CanAccessSearchOption", ((combinedWebFeatures & 1) == 1) ? "true" : "false", false);
                    // When no row matched, the first location with a CustomerID of zero or less is
                    // marked current instead; at most one is marked.
                    if (!hadCurrentLocation)
                    {
                        foreach (var loc in locationList.Locations)
                        {
                            if (loc.CustomerID <= 0)
                            {
                                loc.CurrentLocation = true;
                                break;
                            }
                        }
                    }
                }

            }
            catch (System.ApplicationException exc)
            {
                Globals.Environment.SuppressError(exc);
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // bool.Parse needs the option to hold "true" or "false". If the procedure call
            // returned false, this reads the value left by Index or an earlier Location call.
            ViewBag.CanShowEquipmentSearch = bool.Parse(Globals.Configuration.GetOption("CanAccessSearchOption"));
            return View(locationList);
        }

        /// <summary>
        /// Returns plain text to the caller: "success" or a localized error. int.Parse runs before
        /// the try, so a non-numeric id throws out of the action.
        /// </summary>
        public string LocationSwitch(string id)
        {
            int customerID = int.Parse(id);
            try
            {
                
                InitLegacyEInfoState();
                // A positive id switches to that customer. If the einfo session's Features value
                // is then 0, the user has no rights there and gets the no-rights message.
                if (customerID > 0)
                {
                    einfo.Customer.ChangeLocation(customerID);
                    if (int.Parse(DBSession.Get("Features")) == 0)
                        return ResErrors.NO_RIGHTS_FOR_THIS_LOCATION;
                }
                else if (customerID < 0)
                {
                    // A negative id switches to its absolute value with the second argument true.
                    // An id of 0 changes nothing but still returns "success".
                    einfo.Customer.ChangeLocation(-customerID, true);
                }
            }
            catch (System.ApplicationException)
            {
                return ResErrors.UNKNOWN_ERROR_MSG;
            }
            finally
            {
                ClearLegacyEInfoState();
            }


            return ("success");
        }

        public ActionResult LocationBySearchCriteria(string Text, string TypeSearch)
        {
            LocationList locationList = new LocationList();
            try
            {
                InitLegacyEInfoState();

                SQLString sql = new SQLString();
                switch (TypeSearch)
                {
                    case "locs":
                        sql.Append("EXEC einfo_Service_FindLocationByLocationElements [@ContactID], [@Location]");
                        sql.addString("@Location", Text);
                        break;
                    case "serial":
                        sql.Append("EXEC einfo_Service_FindLocationBySerialNumber [@ContactID], [@SerialNumber]");
                        sql.addString("@SerialNumber", Text);
                        break;
                    case "equip":
                        sql.Append("EXEC einfo_Service_FindLocationByEquipmentNumber [@ContactID], [@EquipNumber]");
                        sql.addString("@EquipNumber", Text);
                        break;
                }
                sql.addInt("@ContactID", Globals.Environment.Session.ContactID);
                Results rs;
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    int combinedWebFeatures = 0;
                    while(rs.HasMoreRecords())
                    {
                        // Despite its name, combinedWebFeatures here holds only the current row's
                        // value.
                        combinedWebFeatures = rs.NZFieldValueInt("WebFeatures");
                        // Rows without bit 1 are skipped. Kept rows always get EquipRight, bits 2
                        // and 4 give ServiceRight and SalesRight, and bit 8 gives MeterRight only
                        // if the row's IsMetered is true. Example: WebFeatures 11 (1+2+8) with
                        // IsMetered true gives service and meter rights but not sales.
                        if ((combinedWebFeatures & 1) == 1)
                        {
                            Location location = new Location();
                            location.CustomerID = rs.NZFieldValueInt("CustomerID");
                            location.Customer = rs.NZFieldValueString("CustomerName");
                            location.Display = rs.NZFieldValueString("Display");
                            location.CustomerNumber = rs.NZFieldValueString("CustomerNumber");
                            location.CurrentLocation = !Globals.Environment.Session.IsMasterMode && location.CustomerID == Globals.Environment.Session.CustomerID;
                            location.WebFeatures = combinedWebFeatures;
                            location.EquipmentID = rs.NZFieldValueInt("EquipmentID");
                            location.EquipLocationID = rs.NZFieldValueInt("EquipLocation");
                            location.EquipmentNumber = rs.NZFieldValueString("EquipmentNumber");
                            location.EquipRight = true;
                            location.MeterRight = ((combinedWebFeatures & 8) == 8) && rs.NZFieldValueBool("IsMetered");
                            location.ServiceRight = (combinedWebFeatures & 2) == 2;
                            location.SalesRight = (combinedWebFeatures & 4) == 4;
                            locationList.Locations.Add(location);
                        }
                        rs.MoveNext();
                    }
                }
                // CloseResults runs whether or not the execute call returned true.
                DG.DB.Connection.CloseResults(rs);
            }
            catch (Exception e)
            {
                // Any exception is passed to MsgBox, and the locations gathered before it are
                // still returned as JSON.
                Globals.Environment.MsgBox(e.Message);
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(locationList.Locations, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Switches the session to locationID first, so the target page opens in that customer's
        /// context. It then redirects by TypeAction to the equipment, meter, sales order or new
        /// service call page.
        /// </summary>
        public ActionResult LocationSearchAction(int EquipmentID, string EquipmentNumber, int locationID, string TypeAction)
        {
                try
                {

                InitLegacyEInfoState();

                einfo.Customer.ChangeLocation(locationID);

                switch (TypeAction)
                {
                    case "equip":
                        return RedirectToAction("EquipmentView", "Service", new { id = EquipmentID });
                    case "meter":
                        return RedirectToAction("Meters", "Service", new { Text = EquipmentNumber, actionID = 0 });
                    case "sales":
                        return RedirectToAction("SalesOrder", "Sales", new { id = EquipmentID });
                    case "service":
                        return RedirectToAction("ServiceCallAdd", "Service", new { eqID = EquipmentID });
                    // An unknown TypeAction falls through to a JSON "success" after the finally
                    // block has run. So does any exception, once it has been passed to MsgBox.
                    default:
                        break;
                }
                }
                catch (Exception e)
                {
                    Globals.Environment.MsgBox(e.Message);
                }
                finally
                {
                    ClearLegacyEInfoState();
                }
            return Json("success", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Here returnData[0] is an error flag, the reverse of the signup arrays. It is "False"
        /// when the temporary password was generated and emailed, and "True" on failure or
        /// exception, with the matching message in returnData[1].
        /// </summary>
        [AllowAnonymous]
        public ActionResult RestorePassword(string EmailAddress)
        {
            string[] returnData = new string[2];
            try
            {
                InitConnection();
                if (Contact.GenerateTemporaryPasswordAndSendEmail(EmailAddress, ResStrings.TEMPORARY_PASSWORD_MESSAGE, ResStrings.RESET_PASSWORD_MESSAGE, ResStrings.NEW_PASSWORD_MESSAGE, ResStrings.TEMPORARY_PASSWORD_SUBJECT))
                {
                    returnData[0] = false.ToString(); ;
                    returnData[1] = ResStrings.RESTORE_PASSWORD_SUCCESS_MSG;
                    return Json(returnData, JsonRequestBehavior.AllowGet);
                }
                else
                {
                    returnData[0] = true.ToString();
                    returnData[1] = ResStrings.RESTORE_PASSWORD_FAILURE_MSG;
                }
            }
            catch (System.Exception exc)
            {
                Globals.Environment.MsgBox(exc.Message);
                returnData[0] = true.ToString();
                returnData[1] = ResStrings.RESTORE_PASSWORD_FAILURE_MSG;
            }

            return Json(returnData, JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// returnData[0] is "True" when EmailUniqueCheck accepts the address, and "False" with the
        /// in-use message on InformationalException. Any other exception leaves the action, and
        /// ContactID is passed into the check by ref.
        /// </summary>
        [AllowAnonymous]
        public ActionResult EmailCheck(string EmailAddress, string FirstName, string LastName, int ContactID)
        {
            string[] returnData = new string[2];
            try
            {
                InitConnection();
                Contact.EmailUniqueCheck(EmailAddress, FirstName, LastName, ref ContactID);
                returnData[0] = true.ToString(); ;
                returnData[1] = "";
                return Json(returnData, JsonRequestBehavior.AllowGet);
            }
            catch (DG.Exceptions.InformationalException)
            {
                returnData[0] = false.ToString();
                returnData[1] = string.Format(ResErrors.EMAIL_ADDRESS_IN_USE_WEB_ACCOUNT_NOT_VALID) + "\n\t" + ResErrors.EMAIL_IN_USE_EXTRA_HINT;
            }
            return Json(returnData, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// errorCode and severityCode default to 0 when absent and are copied unchanged into the
        /// Error model for the view.
        /// </summary>
        [AllowAnonymous]
        public ActionResult Error(int errorCode = 0, int severityCode = 0)
        {

            Error errorModel = new Error();
            errorModel.ErrorID = errorCode;
            errorModel.SeverityID = severityCode;
            return View(errorModel);
        }

        [AllowAnonymous]
        public ActionResult ThankYou(string id)
        {
            string thankYouMessage = "";
            // Only METER_READINGS_SAVED maps to a message; any other id shows an empty one.
            if (id == "METER_READINGS_SAVED")
                thankYouMessage = ResStrings.METER_READINGS_SAVED;
            // The cast to object selects the View(viewName, model) overload; a plain string second
            // argument would bind to the master-page overload instead.
            return View("ThankYou", (object)thankYouMessage);
        }

    }
}
