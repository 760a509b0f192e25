/*
 * Serves the customer portal's equipment, meter and service-call pages. It loads equipment lists
 * and details, builds QR code print links, records move orders, posts meter readings through a
 * chain of stored procedures, and lists, shows, adds and edits service calls. Almost every action
 * wraps its work in InitLegacyEInfoState and ClearLegacyEInfoState inside a try/finally, and turns
 * an ApplicationException into a redirect to the gateway index; other exceptions propagate.
 * Service-list state lives in session-backed properties: the current status filter, the last list
 * mode and a saved copy of both. Equipment pages switch that state to include canceled calls,
 * ServiceCalls switches it back, and ServiceCall reads the filter to decide whether a call may be
 * opened.
 */
using DaltaVik.CustomerUI.Domain;
using DaltaVik.CustomerUI.Models;
using DG.DB;
using einfo;
using einfoAPP.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace DaltaVik.CustomerUI.Controllers
{
    /// <summary>
    /// The actions share per-user list state through the session-backed properties below rather
    /// than through instance fields, because ASP.NET MVC creates a new controller instance for each
    /// request.
    /// </summary>
    public class ServiceController : DGBaseController
    {
        /// <summary>
        /// Application setting read by EquipmentView; the value "1", or "true" or "yes" in any
        /// letter case, turns the primary note on.
        /// </summary>
        private const string _primaryNoteKey = "ShowPrimaryNote";

        // The lists' state of the user, kept in the user's session.
        private static bool _bIncludeCanceled { get { return (bool)(GetKeyFromSession("ServiceIncludeCanceled") ?? false); } set { PutKeyInSession("ServiceIncludeCanceled", value); } }
        /// <summary>
        /// Set by SetCanceledState and true only after EquipmentMix or EquipmentMixItems, so
        /// refused views and edits return to the mix page instead of the equipment list. It reads
        /// as false when the key is absent from the session.
        /// </summary>
        private static bool _bAccessIsFromMix { get { return (bool)(GetKeyFromSession("ServiceAccessIsFromMix") ?? false); } set { PutKeyInSession("ServiceAccessIsFromMix", value); } }
        /// <summary>
        /// Holds the status filter that SetCanceledState saved just before an equipment page
        /// replaced it; null means nothing is saved. ServiceCall copies it back into
        /// _sServiceFilter only when _bIncludeCanceled is false, and SetNormalState clears it.
        /// </summary>
        private static string _sKeepServiceFilter { get { return (string)GetKeyFromSession("ServiceKeepFilter"); } set { PutKeyInSession("ServiceKeepFilter", value); } }
        /// <summary>
        /// Holds the list mode saved together with _sKeepServiceFilter; it is 0 when nothing is
        /// saved.
        /// </summary>
        private static int _iKeepServiceMode { get { return (int)(GetKeyFromSession("ServiceKeepMode") ?? 0); } set { PutKeyInSession("ServiceKeepMode", value); } }
        /// <summary>
        /// Comma-separated, single-quoted status codes such as "'P','S','D'", passed to the
        /// service-call procedures and to CanAccessServiceCall. A session without the key behaves
        /// as pending only, "'P'".
        /// </summary>
        private static string _sServiceFilter { get { return (string)GetKeyFromSession("ServiceFilter") ?? "'P'"; } set { PutKeyInSession("ServiceFilter", value); } }
        /// <summary>
        /// Holds the last service-call list mode shown. AdjustModeBasedOnRights falls back to it,
        /// and refused ServiceCall requests redirect to it. It reads as Pending until first set.
        /// </summary>
        private static int _iLastServiceMode { get { return (int)(GetKeyFromSession("ServiceLastMode") ?? ServiceCallListMode.Pending); } set { PutKeyInSession("ServiceLastMode", value); } }

        //Enhanced Equipment search
        public ActionResult EquipmentSearch(string Text, bool IncludeItems = true)
        {
            // Searches equipment by Text. The list, plus its items when IncludeItems is true, is
            // loaded for the EQUIPMENT right, and the check after the try picks the partial or the
            // full view.
            EquipmentList eList = new EquipmentList();
            try
            {
                InitLegacyEInfoState(); 
                // SetCanceledState copies the current filter into the keep slot before this
                // assignment overwrites it. With bHistoryCheckDone false, the canceled, cleared
                // and invoiced codes are added only if the user has the service-history right.
                _sServiceFilter = SetCanceledState(false, false);
                eList.Load(EquipmentListMode.Search, Text, IncludeItems, Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                // Any ApplicationException from loading sends the user to the gateway index; the
                // finally block still clears the legacy state before the redirect is returned.
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // AJAX requests and child-action renders get only the EquipmentsPartial markup; a
            // normal navigation gets the full Equipments page with the same model.
            if (Request.IsAjaxRequest() || ControllerContext.IsChildAction)
                return PartialView("EquipmentsPartial", eList);
            else
                return View("Equipments", eList);

        }

        /// <summary>
        /// Lists equipment in the given EquipmentListMode with empty search text and with items
        /// included. Like EquipmentSearch, it switches the session to the filter that includes
        /// canceled calls.
        /// </summary>
        public ActionResult Equipments(int Mode)
        {
            EquipmentList eList = new EquipmentList();

            try
            {
                InitLegacyEInfoState(); 
                _sServiceFilter = SetCanceledState(false, false);
                eList.Load(Mode, "", true, Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            if (Request.IsAjaxRequest() || ControllerContext.IsChildAction)
                return PartialView("EquipmentsPartial", eList);
            else
                return View("Equipments", eList);

        }

        /// <summary>
        /// Receives the posted equipment list with each row's PrintQRCode flag. It renders
        /// QRCodesPrint with one model per accepted flagged equipment, each link carrying an
        /// encrypted location token and a hash of the equipment ID.
        /// </summary>
        [HttpPost]
        public ActionResult Equipments(EquipmentList eqList)
        {
            QRCodeEquipmentList qrList = new QRCodeEquipmentList();
            List<int> IDList = new List<int>();
            string key = "";
            string strHValue = "";
            string QRcodeURL = "";

            try
            {
                InitLegacyEInfoState();

                // In master mode the session customer acts as a location: the customer IDs whose
                // LocationID equals it are collected, and only equipment whose CalcLocationID is
                // among them gets a code. Outside master mode every flagged equipment is accepted.
                if (Globals.Environment.Session.IsMasterMode)
                {
                    SQLString sqlLoc = new DG.DB.SQLString("SELECT CustomerID FROM ARCustomers where LocationID = [@Key]");
                    sqlLoc.addString("@Key", DBSession.Get("CustomerID"));
                    DG.DB.Results rsLoc;
                    // Rows are read only when the query call returns true; otherwise IDList stays
                    // empty and, in master mode, no equipment qualifies.
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlLoc, out rsLoc))
                    {
                        while (rsLoc.HasMoreRecords())
                        {
                            IDList.Add(rsLoc.NZFieldValueInt("CustomerID"));
                            rsLoc.MoveNext();
                        }
                    }
                }

                foreach (var Eq in eqList.Equipments)
                {
                    if (Eq.PrintQRCode)
                    {
                        if (!Globals.Environment.Session.IsMasterMode || IDList.Contains(Eq.CalcLocationID))
                        {
                            // The token is built from the equipment's own CalcLocationID, not from
                            // the session customer. The hash below takes the already URL-encoded
                            // token as its key.
                            key = BuildToken(Eq.CalcLocationID);
                            strHValue = UIHash.CreateSha256Hash(Eq.EquipmentID, key);
                            QRcodeURL = Request.Url.ToString();
                            // Cutting PathAndQuery off the end of the absolute request URL leaves
                            // only the scheme, host and port, so every link points at the site
                            // that served the post.
                            QRcodeURL = QRcodeURL.Substring(0, QRcodeURL.Length - Request.Url.PathAndQuery.Length);

                            // The query appended next has the form key=<token>&hValue=<hash>. The
                            // token is already URL-encoded by BuildToken; the hash is appended
                            // exactly as returned.
                            QRcodeURL += Url.Action("Equipment", "Mobile", new { id = Eq.EquipmentID });

                            QRcodeURL += "?key=" + key;

                            QRcodeURL += "&hValue=" + strHValue;

                            qrList.Equipments.Add(Eq.GetQRCodeModel(QRcodeURL));

                        }
                    }
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            
            return View("QRCodesPrint", qrList);
        }

        /// <summary>
        /// Builds the location token: the MobileAccessToken application setting, a colon and the
        /// location ID, so a setting of "abc" with location 42 gives "abc:42". The result is
        /// encrypted with the "QRCodeAccess" argument and URL-encoded. A missing setting
        /// concatenates as empty, giving ":42".
        /// </summary>
        private string BuildToken(int LocationID )
        {
            string tokenValue = ConfigurationManager.AppSettings["MobileAccessToken"];
            tokenValue += ':' + LocationID.ToString();
            DGUtils dgUtils = new DGUtils();
            return HttpUtility.UrlEncode(dgUtils.Encrypt(tokenValue, "QRCodeAccess"));
        }
        /// <summary>
        /// Loads the list for the given mode and item choice without touching the session filter,
        /// unlike Equipments and EquipmentSearch.
        /// </summary>
        public ActionResult EquipmentList(int Mode, bool IncludeItems)
        {
            EquipmentList eList = new EquipmentList();

            try
            {
                InitLegacyEInfoState();
                eList.Load(Mode, "", IncludeItems, Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            if (Request.IsAjaxRequest() || ControllerContext.IsChildAction)
                return PartialView("EquipmentsPartial", eList);
            else
                return View("Equipments", eList);

        }

        /// <summary>
        /// Shows one equipment's detail page when the session may access it; a null id becomes 0. A
        /// refused access sets EquipmentID to 0, and the code after the try turns that into a
        /// redirect.
        /// </summary>
        public ActionResult EquipmentView(int? id)
        {
            Equipment eq = new Equipment();
            eq.EquipmentID = id != null ? id.Value : 0;

            try
            {
                InitLegacyEInfoState();
                if (eq.CanAccessEquipment(eq.EquipmentID))
                {
                    // -100 is passed as the second Load argument here and in ServiceCallAdd, while
                    // ServiceCall and ServiceCallEdit pass a real call ID there.
                    eq.Load(eq.EquipmentID, -100);
                    ViewBag.HasPrimaryNote = false;
                    // The primary note is shown only when GetCompanyCustomerStatus is true and the
                    // setting is "1", "true" or "yes". A missing or empty setting leaves
                    // HasPrimaryNote false.
                    string showPrimaryNote = ConfigurationManager.AppSettings[_primaryNoteKey];
                    if (eq.GetCompanyCustomerStatus() && showPrimaryNote != null && showPrimaryNote.Length > 0)
                    {
                        if (showPrimaryNote == "1" || showPrimaryNote.ToLower() == "true" || showPrimaryNote.ToLower() == "yes")
                            ViewBag.HasPrimaryNote = true;
                    }
                    // Each ViewBag flag takes only the bool result of SimpleAccessCheck. The
                    // meters flag also requires the equipment to be metered, so a user with the
                    // METERS right still sees no meters for unmetered equipment.
                    int customerID, locationID, features;
                    ViewBag.HasSalesRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SALES, out customerID, out locationID, out features);
                    ViewBag.HasServiceRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE, out customerID, out locationID,out features);
                    ViewBag.HasMetersRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.METERS, out customerID, out locationID, out features) && eq.IsMetered;
                    ViewBag.HasServiceHistoryRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICEHIST, out customerID, out locationID, out features);
                }
                else
                {
                    eq.EquipmentID = 0;
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // EquipmentID is 0 here after a null id, a refused access or an ID of 0. The redirect
            // returns to the mix page or to the full equipment list, depending on
            // _bAccessIsFromMix.
            if (eq.EquipmentID > 0)
            {
                return View("EquipmentView", eq);
            }
            else
            {
                if (!_bAccessIsFromMix) return RedirectToAction("Equipments", "Service", new { Mode = EquipmentListMode.All });

                return RedirectToAction("EquipmentMix", "Service");
            }

        }

        /// <summary>
        /// Follows the same flow as EquipmentView but is keyed by item ID, using CanAccessItem and
        /// LoadItem. It sets no primary-note flag, and the meters right is not tied to IsMetered.
        /// </summary>
        public ActionResult EquipmentViewByItemID(int? id)
        {
            Equipment eq = new Equipment();
            eq.ItemID = id != null ? id.Value : 0;

            try
            {
                InitLegacyEInfoState();
                if (eq.CanAccessItem(eq.ItemID))
                {
                    eq.LoadItem(eq.ItemID, "");
                    int customerID, locationID, features;
                    ViewBag.HasSalesRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SALES, out customerID, out locationID, out features);
                    ViewBag.HasServiceRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE, out customerID, out locationID, out features);
                    ViewBag.HasMetersRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.METERS, out customerID, out locationID, out features);
                    ViewBag.HasServiceHistoryRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICEHIST, out customerID, out locationID, out features);
                }
                else
                {
                    eq.ItemID = 0;
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            if (eq.ItemID > 0)
            {
                return View("EquipmentView", eq);
            }
            else
            {
                if (!_bAccessIsFromMix) return RedirectToAction("Equipments", "Service", new { Mode = EquipmentListMode.All });

                return RedirectToAction("EquipmentMix", "Service");
            }

        }

        /// <summary>
        /// Loads the mixed equipment view. SetCanceledState(true, true) records that the user came
        /// from the mix and builds the filter as if the history right were present, so canceled
        /// calls and the configured cleared and invoiced statuses are included.
        /// </summary>
        public ActionResult EquipmentMix()
        {
            EquipmentMix eqMix = new EquipmentMix();

            try
            {
                InitLegacyEInfoState();
                _sServiceFilter = SetCanceledState(true,true);
                eqMix.Load();
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            return View(eqMix);
        }

        /// <summary>
        /// Lists mix items for the search text. Besides setting the mix filter, it sets the last
        /// mode to History, so later fallbacks and refused-call redirects land on the history list.
        /// It always returns the full Equipments view.
        /// </summary>
        public ActionResult EquipmentMixItems(string Text)
        {
            EquipmentList eList = new EquipmentList();

            try
            {
                InitLegacyEInfoState(); 
                _sServiceFilter = SetCanceledState(true,true);
                _iLastServiceMode = ServiceCallListMode.History;
                eList.Load(EquipmentListMode.MixItems, Text, true, Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View("Equipments", eList);

        }

        /// <summary>
        /// Prepares an empty move order form with all equipment (items excluded), the location
        /// list, and the current date and time as the request date.
        /// </summary>
        public ActionResult EquipmentMoveOrder()
        {
            EquipmentMoveOrder mov = new EquipmentMoveOrder();
            mov.Equipment = new EquipmentList();

            try
            {
                InitLegacyEInfoState();
                mov.Equipment.Load(EquipmentListMode.All, "", false, Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
                mov.LoadLocations();
                mov.RequestDate = new Domain.DGUtils.DGDateTime();
                mov.RequestDate.Date = DateTime.Now;
                // When contact identity is enforced, the requestor name is prefilled with the
                // session contact's preferred full name; otherwise it stays unset.
                mov.DoNotEnforceContractIdentity = Globals.Configuration.Settings.DoNotEnforceContactIdentity;
                if (!mov.DoNotEnforceContractIdentity)
                {
                    einfo.Contact.Data dContactData = einfo.Contact.GetContactData(Globals.Environment.Session.ContactID);
                    mov.RequestorName = dContactData.PrefFullName;
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View(mov);
        }


        /// <summary>
        /// Saves the posted move order and redirects to the open move orders. An
        /// ApplicationException from Save goes to the gateway index instead.
        /// </summary>
        [HttpPost]
        public ActionResult EquipmentMoveOrder(EquipmentMoveOrder moveOrder)
        {
            try
            {
                InitLegacyEInfoState();
                moveOrder.Save();
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return RedirectToAction("EquipmentMoveHistory", "Service", new { Mode = EquipmentMoveOrderListMode.Open });
        }

        public ActionResult EquipmentMoveHistory(int Mode)
        {
            EquipmentMoveOrderList movList = new EquipmentMoveOrderList();
            try
            {
                InitLegacyEInfoState();
                // ListMode is copied onto the model before Load so the view knows which
                // EquipmentMoveOrderListMode it is showing.
                movList.ListMode = Mode;
                movList.Load(Mode, Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View("EquipmentMoveHistory", movList);
        }

        /// <summary>
        /// Anonymous meter-entry page opened with an access code ac. The UI language comes from the
        /// browser's Accept-Language list, applied through a GatewayController created only for
        /// that call.
        /// </summary>
        [AllowAnonymous]
        public ActionResult AgentMeters(string ac)
        {
            EquipmentList eList = new EquipmentList();
            GatewayController g = new GatewayController();
            g.SetUILanguage(Request.UserLanguages);

            // With no code, the page is rendered at once with an error and no database work. A
            // local request gets configuration guidance; any other request gets the invalid-token
            // message.
            if (string.IsNullOrWhiteSpace(ac))
            {
                eList.ErrorMsg = Utils.IsLocalRequest ? "There appears to be a configuration problem. Here are two suggestions: 1. Make sure you are NOT previewing from within e-automate, or 2. Make sure that the e-info URL set in the e-Agent task or in e-automate options is pointed to the e-info application root." : DaltaVik.CustomerUI.Resources.ResErrors.ACCESS_TOKEN_IS_INVALID;
                return View("MetersAuto", eList);
            }

            try
            {
                // Unlike the other actions, this one calls InitConnection before
                // InitLegacyEInfoState.
                InitConnection();
                InitLegacyEInfoState();

                // An existing forms-authentication ticket is removed, so later requests from this
                // browser are no longer signed in.
                if (User.Identity.IsAuthenticated)
                {
                    FormsAuthentication.SignOut();
                }

                int customerID, locationID, features;
                ViewBag.HasEquipmentRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT, out customerID, out locationID, out features);

                // The list is filled by LoadForAgentMeters from the code; an ApplicationException
                // there redirects to the gateway.
                eList.LoadForAgentMeters(ac);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View("MetersAuto", eList);
        }

        /// <summary>
        /// Shows the list for Meters
        /// </summary>
        /// <param name="Text">Equipment Number to search</param>
        /// <param name="Mode">Default or Search</param>
        public ActionResult Meters(string Text = "", int Mode = EquipmentListMode.All)
        {
	        // The EQUIPMENT right sets ViewBag.HasEquipmentRights, and LoadForMeters receives Mode
	        // and the search text, which default to EquipmentListMode.All and an empty string.
	        EquipmentList eList = new EquipmentList();

            try
            {
                InitLegacyEInfoState();
                int customerID, locationID, features;
                ViewBag.HasEquipmentRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT, out customerID, out locationID, out features);
                eList.LoadForMeters(Mode, Text);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View(eList);
        }

        /// <summary>
        /// Posts the edited readings one equipment at a time. A false from PostMeters marks the
        /// batch incomplete, but the loop still posts the rest; only a batch in which every
        /// equipment posted leaves the page.
        /// </summary>
        [HttpPost]
        public ActionResult Meters(EquipmentList list)
        {
            Boolean bPostedAll = true;  //If the meters are not post somewhere the list is returned
            InitLegacyEInfoState();
            foreach(Equipment eq in list.Equipments)
            {
                if (!eq.PostMeters()) bPostedAll = false;              
            }
            ClearLegacyEInfoState();

            //We post metters one Equipment at a time, some are success, some are missing
            //redirect to "card 1" only when all were posted
            if (bPostedAll)
                return RedirectToAction("Index", "Gateway");
            else
                return View(list);
        }

        /// <summary>
        /// Returns the equipment's meter readings as JSON, with GetFullHistory passed through to
        /// GetMeterHistory. An ApplicationException yields a redirect instead of JSON.
        /// </summary>
        public ActionResult MeterHistory(int EquipmentID, bool GetFullHistory)
        {
            List<MeterReading> MeterHistory = new List<MeterReading>();
            Equipment e = new Equipment();

            try
            {
                InitLegacyEInfoState();
                e.GetMeterHistory(EquipmentID, GetFullHistory);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            
            return Json(e.MeterReadings, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the number of meter history rows as a JSON string, for example "12" rather than
        /// the number 12.
        /// </summary>
        public ActionResult MeterHistoryCount(int EquipmentID)
        {
            List<MeterReading> MeterHistory = new List<MeterReading>();
            Equipment e = new Equipment();
            int iCount = 0;

            try
            {

                InitLegacyEInfoState();
                iCount = e.GetMeterHistoryCount(EquipmentID);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(iCount.ToString(), JsonRequestBehavior.AllowGet); 
        }

        /// <summary>
        /// Anonymous endpoint that binds a MeterReading from the request, runs Validate on it and
        /// returns the same object as JSON. The client therefore sees whatever Validate filled in,
        /// such as the severity values SaveSingleMeter reads.
        /// </summary>
        [AllowAnonymous]
        public ActionResult ValidateMeter(MeterReading meter)
        {
            try
            {
                InitLegacyEInfoState();
                meter.Validate();
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(meter, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Anonymous batch save. Without the METERS right it returns a JSON empty string; otherwise
        /// each entry goes through SaveSingleMeter, and the responses come back in input order.
        /// </summary>
        [AllowAnonymous]
        public ActionResult SaveAllMeters(List<AllMetersToSave> allMeters)
        {
            List<DGMeterResponse> meterResponses = new List<DGMeterResponse>();

            try
            {
                InitLegacyEInfoState();
                // This overload of SimpleAccessCheck returns only a bool. The early return still
                // runs the finally block below.
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.METERS))
                {
                    return Json("", JsonRequestBehavior.AllowGet);
                }

                foreach (AllMetersToSave m in allMeters)
                {
                    meterResponses.Add(SaveSingleMeter(m.EquipmentID, m.ReadingDate, m.MeterReads));
                }

            }
            catch (ApplicationException aex)
            {
                // An ApplicationException ends the batch without an error response; the responses
                // gathered so far are still returned as JSON.
                string strError = aex.Message;
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(meterResponses, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Saves one equipment's readings. It validates every reading and returns without writing
        /// if all are missing; otherwise it runs four procedures in order: the group insert, one
        /// insert per reading, the post to equipment history and the virtual meter calculation. A
        /// failure at any step returns IsSuccess false with a ResponseMessage naming that step, and
        /// writes already made are not undone here.
        /// </summary>
        private DGMeterResponse SaveSingleMeter(int EquipmentID, string ReadingDate, List<MeterReading> meterReads)
        {
            DGMeterResponse oMResponse = new DGMeterResponse();
            try
            {
                CultureInfo ci = CultureInfo.CreateSpecificCulture(Globals.Environment.Session.UserLanguage);
                
                oMResponse.EquipmentID = EquipmentID;
                // The date text is parsed with the culture of the session language, so day and
                // month order follow the user's language. Unparsable text throws FormatException,
                // which the final catch turns into IsSuccess false.
                DateTime dReadingDate = DateTime.Parse(ReadingDate, ci);

                // Source value sent to the group insert. It is 3 unless any reading has a positive
                // Severity or fails the sanity check, which switches it to 9 for the whole group.
                Int32 iMeterReadingGroupID = 3;
                int iSeverity;
                int iMissingReadings = 0;
                int iTotalReadings = 0;
                // Group validity turns false when any reading has both a positive Severity and a
                // positive SeverityType, and this loop never sets it back to true.
                Boolean bIsValid=true;
                bool bHasMissingMeter = false;

                int SeverityType;
                bool isMissing;

                // The first pass stamps each reading with the equipment and date, then calls
                // Validate. The severity, missing and sanity values read afterwards decide the
                // group source, the group validity and whether anything is written.
                foreach (MeterReading m in meterReads)
                {
                    m.EquipmentID = EquipmentID;
                    m.ReadingDate = dReadingDate;
                    m.Validate();
                    iSeverity = m.Severity;
                    isMissing = m.IsMissing;
                    SeverityType = m.SeverityType;

                    if (iSeverity > 0)
                    {
                        iMeterReadingGroupID = 9;

                        if (SeverityType > 0)
                        {
                            bIsValid = false;
                        }
                    }
                    else if (!m.IsWithinSanityCheck)
                    {
                        iMeterReadingGroupID = 9;
                    }

                    if (isMissing)
                    {
                        iMissingReadings++;
                    }

                    iTotalReadings++;
                }

                // Nothing is written when every reading is missing, and an empty list also counts
                // because 0 missing equals 0 total. With 3 readings of which 2 are missing, the
                // group is written and all 3 readings are inserted.
                if (iMissingReadings == iTotalReadings)
                {
                    bHasMissingMeter = true;
                }

                if (!bHasMissingMeter)
                {
                    // One Command object is reused for all four procedures; each later step resets
                    // it with SetProcedure and ClearParameters.
                    Command cmdInsertMG = new DG.DB.Command();

                    string NullParm = null;

                    cmdInsertMG.SetProcedure("MT_MeterReadingGroups_Insert");
                    // The new group ID comes back through this output parameter; it is read after
                    // the call so the reading inserts can reference the group.
                    cmdInsertMG.AddInt("@vi_MeterReadingGroupID", 8, DG.DB.Command.ParameterDirection.OUT); // output var
                    cmdInsertMG.AddInt("@vi_EquipmentID", EquipmentID);
                    cmdInsertMG.AddInt("@vi_MeterSourceID", iMeterReadingGroupID);
                    cmdInsertMG.AddDate("@vd_ReadingDate", dReadingDate);
                    cmdInsertMG.AddString("@vd_OverrideBillingDate", NullParm);
                    cmdInsertMG.AddString("@vi_ReferenceID",NullParm);
                    cmdInsertMG.AddString("@vs_Reference", String.Empty);
                    cmdInsertMG.AddString("@vs_SubReference", String.Empty);
                    cmdInsertMG.AddInt("@vi_TransactionTypeID", 52); 
                    cmdInsertMG.AddBool("@vb_IsValid", bIsValid);
                    cmdInsertMG.AddBool("@vb_UsedByWarranty", false);
                    cmdInsertMG.AddString("@vs_UpdatorID", "admin");

                    // The failure message is set before each call and replaced by the next step's
                    // message, so an exception returns the message of the step that failed.
                    // Success replaces it with METERS_WERE_POSTED.
                    oMResponse.ResponseMessage = "Call to MT_MeterReadingGroups_Insert failed with EquipmentID = " + EquipmentID.ToString();

                    try
                    {
                        DG.DB.Connection.ExecuteCommand(cmdInsertMG);
                    }
                    catch (Exception exp)
                    {
                        string s = exp.Message;
                        // Any exception, not only ApplicationException, ends this equipment with
                        // IsSuccess false, and the later steps are skipped.
                        oMResponse.IsSuccess = false;
                        return oMResponse;
                    }


                    iMeterReadingGroupID = cmdInsertMG.ParameterInt("@vi_MeterReadingGroupID");

                    // ClearParameters at the top of each pass also removes the group insert's
                    // parameters, which the reused command still holds.
                    cmdInsertMG.SetProcedure("MT_MeterReadings_Insert");
                    foreach (MeterReading meterR in meterReads)
                    {
                        cmdInsertMG.ClearParameters();

                        // Billing validity is decided per reading: a reading is valid only when
                        // its SeverityType is not positive, independent of the group's earlier
                        // bIsValid.
                        if (meterR.SeverityType > 0)
                        {
                            bIsValid = false;
                        }
                        else
                        {
                            bIsValid = true;
                        }
                        // An invalid reading's ActualReading is set to -1 on the caller's object.
                        // A value of -1, whether set here or already present, makes the actual go
                        // through AddZNDouble with 0 instead of the reading.
                        if (!bIsValid)meterR.ActualReading = -1;

                        cmdInsertMG.AddInt("@vi_MeterReadingID", 8, DG.DB.Command.ParameterDirection.OUT); // output var
                        cmdInsertMG.AddInt("@vi_MeterReadingGroupID", iMeterReadingGroupID);
                        cmdInsertMG.AddInt("@vi_MeterID", meterR.MeterID);
                        // The display value is always sent, converted to decimal with the 6 and 18
                        // arguments.
                        cmdInsertMG.AddDecimal("@vd_Display", (decimal)meterR.DisplayReading, 6, 18, DG.DB.Command.ParameterDirection.IN);

                        if (meterR.ActualReading == -1)
                        {
                            cmdInsertMG.AddZNDouble("@vd_Actual", 0);
                        }
                        else
                        {
                            cmdInsertMG.AddDecimal("@vd_Actual", (decimal)meterR.ActualReading, 6, 18, DG.DB.Command.ParameterDirection.IN);
                        }

                        cmdInsertMG.AddZNInt("@vd_Credits", 0);
                        cmdInsertMG.AddString("@vs_Remarks", String.Empty);
                        cmdInsertMG.AddBool("@vb_IsValidForBilling", bIsValid);
                        cmdInsertMG.AddBool("@vb_IsEstimate", false);
                        cmdInsertMG.AddBool("@vb_IsOverEstimate", false);
                        cmdInsertMG.AddString("@vi_OverriddenID", NullParm);
                        cmdInsertMG.AddBool("@vb_WasReset", false);
                        cmdInsertMG.AddInt("@vb_ResetValue", 0);
                        cmdInsertMG.AddBool("@vb_IsRollOver", meterR.IsRollover);
                        cmdInsertMG.AddBool("@vb_IsValid", bIsValid);
                        cmdInsertMG.AddString("@vs_UpdatorID", "admin");
                        cmdInsertMG.AddBool("@vb_PostGeneral", true);
                        cmdInsertMG.AddBool("@vb_PostToMTMeters", true);
                        cmdInsertMG.AddBool("@vb_PostToSCContractDetailMeters", true);

                        oMResponse.ResponseMessage = "Call to MT_MeterReadings_Insert failed with EquipmentID = " + EquipmentID.ToString() + " MeterID = " + meterR.MeterID.ToString() + "ReadingGroupID = " + iMeterReadingGroupID.ToString();
                        try
                        {
                            DG.DB.Connection.ExecuteCommand(cmdInsertMG);
                        }
                        catch (Exception exp)
                        {
                            string s = exp.Message;
                            oMResponse.IsSuccess = false;
                            return oMResponse;
                        }

                    }

                    cmdInsertMG.ClearParameters();

                    // After all readings are in, the group is posted to equipment history with the
                    // reading date and mode 1.
                    cmdInsertMG.SetProcedure("MT_MeterReadingGroup_PostToEquipmentHistory");
                    cmdInsertMG.AddInt("@vi_EquipmentID", EquipmentID);
                    cmdInsertMG.AddInt("@vi_MeterReadingGroupID", iMeterReadingGroupID);
                    cmdInsertMG.AddDate("@vd_Date", dReadingDate);
                    cmdInsertMG.AddString("@vs_UserID", "admin");
                    cmdInsertMG.AddInt("@vi_Mode", 1);
                    oMResponse.ResponseMessage = "Call to MT_MeterReadingGroup_PostToEquipmentHistory failed with EquipmentID = " + EquipmentID.ToString() + "ReadingGroupID = " + iMeterReadingGroupID.ToString();

                    try
                    {
                        DG.DB.Connection.ExecuteCommand(cmdInsertMG);
                    }
                    catch (Exception exp)
                    {
                        string s = exp.Message;
                        oMResponse.IsSuccess = false;
                        return oMResponse;
                    }


                    //calculate virtual meters
                    cmdInsertMG.ClearParameters();
                    // Virtual meters are then computed for the group, with the four return
                    // parameters passed as null strings.
                    cmdInsertMG.SetProcedure("MT_CalculateVirtuals");
                    cmdInsertMG.AddInt("@vi_MeterReadingGroupID", iMeterReadingGroupID);
                    cmdInsertMG.AddString("@ri_VirtualSeverity", NullParm);
                    cmdInsertMG.AddString("@rb_VirtualIsValid", NullParm);
                    cmdInsertMG.AddString("@rb_VirtualWithinSanityCheck", NullParm);
                    cmdInsertMG.AddString("@ri_VirtualSeverityType", NullParm);
                    oMResponse.ResponseMessage = "Call to MT_CalculateVirtuals failed with EquipmentID = " + EquipmentID.ToString() + "ReadingGroupID = " + iMeterReadingGroupID.ToString();
                    try
                    {
                        DG.DB.Connection.ExecuteCommand(cmdInsertMG);
                    }
                    catch (Exception exp)
                    {
                        string s = exp.Message;
                        oMResponse.IsSuccess = false;
                        return oMResponse;
                    }


                    // Success is reported only after all four steps have finished without an
                    // exception.
                    oMResponse.ResponseMessage = DaltaVik.CustomerUI.Resources.ResErrors.METERS_WERE_POSTED;
                    oMResponse.IsAllMissing = false;
                    oMResponse.IsSuccess = true;
                }
                else
                {
                    // Every reading was missing here, so nothing was written. The response sets
                    // IsAllMissing so the caller can tell this outcome from a database failure.
                    if (bHasMissingMeter)
                    {
                        oMResponse.ResponseMessage = DaltaVik.CustomerUI.Resources.ResErrors.NO_METERS_WERE_POSTED + "  " + DaltaVik.CustomerUI.Resources.ResErrors.ALL_METERS_WERE_MISSING;
                        oMResponse.IsAllMissing = true;
                    }
                    else
                    {
                        oMResponse.ResponseMessage = DaltaVik.CustomerUI.Resources.ResErrors.NO_METERS_WERE_POSTED + "  " + DaltaVik.CustomerUI.Resources.ResErrors.CHECK_INDIVIDUAL_METERS_FOR_STATUS;
                        oMResponse.IsAllMissing = false;
                    }
                    oMResponse.IsSuccess = false;
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                oMResponse.IsSuccess = false;
                return oMResponse;
            }
            catch (FormatException)
            {
                // Raised by DateTime.Parse on the reading date text, before any ResponseMessage is
                // set, so the response carries only the EquipmentID and IsSuccess false.
                oMResponse.IsSuccess = false;
                return oMResponse;
            }
            return oMResponse;
        }

        //Disregard paging
        public ActionResult ServiceCallSearch(string Text)
        {
            // Searches service calls of every status in the filter for Text, without paging, and
            // renders the ServiceCalls view.
            ServiceCallList sc = new ServiceCallList();
            sc.SearchText = Text;
            sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALLS;

            try
            {
                InitLegacyEInfoState();

                int customerID, locationID, features;
                // Without the SERVICE right the action returns null, which MVC sends as an empty
                // response; the finally block still clears the legacy state.
                if (!Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE, out customerID, out locationID, out features)) return null;

                SQLString sql = new DG.DB.SQLString();
                // The filter comes from SetCanceledState with the history check not done, so
                // canceled, cleared and invoiced codes depend on the service-history right and the
                // configuration options.
                _sServiceFilter = SetCanceledState(false,false);
                // The text is wrapped as a quoted LIKE pattern, so abc becomes '%abc%', and it is
                // cut to 255 characters before binding; the status filter is cut to 64.
                Text = string.Format("'%{0}%'", Text);

                sql.Append("EXEC Web_CustomerServiceDetail [@CustomerID], [@IsMasterMode], [@StatusFilter], [@SearchText]");
                sql.addString("@StatusFilter", Globals.Environment.TrimStringToLength(_sServiceFilter, 64));
                sql.addInt("@CustomerID", customerID);
                sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode );
                sql.addString("@SearchText", Globals.Environment.TrimStringToLength(Text, 255));

                DG.DB.Results rs;
                bool fAttach = false;
                int iAttach = 0;
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        ServiceCall callResult = new ServiceCall();
                        callResult.EquipmentNumber = rs.NZFieldValueString("EquipmentNumber");
                        callResult.CallID = rs.NZFieldValueID("CallID");
                        callResult.CallNumber = rs.NZFieldValueString("CallNumber");
                        string strCaller = "";
                        string strPhone = "";
                        string strEmail = "";
                        // The Caller column packs the name, phone and email separated by " -- ",
                        // and GetCallerFields splits them into the three fields.
                        GetCallerFields(rs.NZFieldValueString("Caller"), ref strCaller, ref strPhone, ref strEmail);
                        callResult.Caller = strCaller;
                        callResult.Phone = strPhone;
                        callResult.Email = strEmail;
                        // OpenDate is parsed with the current culture. A close date that fails to
                        // parse leaves CloseDate at its default.
                        callResult.OpenDate = DateTime.Parse(rs.NZFieldValueString("CallOpenDate"));

                        DateTime DateOfClose;
                        if (DateTime.TryParse(rs.NZFieldValueString("CallCloseDate"), out DateOfClose)) callResult.CloseDate = DateOfClose;

                        callResult.CallType = rs.NZFieldValueString("CallType");
                        callResult.Description = rs.NZFieldValueString("Description");
                        callResult.Status = GetStatusString(rs.NZFieldValueString("Status"));
                        // The estimated date is used only when ShowEstDate is 1; otherwise
                        // DateTime.MinValue marks it as not shown.
                        if (rs.NZFieldValueInt("ShowEstDate") == 1)
                        {
                            callResult.EstimatedDate = DateTime.Parse(rs.NZFieldValueString("CallEstDate"));
                        }
                        else
                        {
                            callResult.EstimatedDate = DateTime.MinValue;
                        }
                        callResult.Address = rs.NZFieldValueString("Address");
                        callResult.City = rs.NZFieldValueString("City");
                        callResult.State = rs.NZFieldValueString("State");
                        callResult.Zip = rs.NZFieldValueString("Zip");
                        callResult.CustomerNumber = rs.NZFieldValueString("CustomerNumber");
                        callResult.CustomerName = rs.NZFieldValueString("CustomerName");
                        callResult.PONumber = rs.NZFieldValueString("PONumber");
             
                        // Unread call notes are loaded only when the licence flag in session is
                        // set, and the flag must be present because casting a missing value to
                        // bool throws. The maximum attachment size is fetched once, from the first
                        // row, and reused for every call.
                        if ((bool)GetKeyFromSession("DeskTechIsLicensed"))
                        {
                            callResult.CallNotes.LoadUnreadForCall(callResult.CallID, false, Globals.Environment.Constants.enmRightsFeatures.SERVICE);
                            if(!fAttach)
                            {
                                iAttach = callResult.CallNotes.GetMaxAttachSize();
                                fAttach = true;
                            }
                            callResult.CallNotes.MaxAttachFileSize = iAttach;
                        }

                        // A non-null Model column wins. Otherwise a model in parentheses is split
                        // out of the equipment number: "EQ100 (M200)" has "(" at 6 and ")" at 11,
                        // giving model "M200" (length 4) and number "EQ100" after trimming.
                        if (!rs.FieldValueIsNull("Model"))
                        {
                            callResult.EquipmentModel = rs.NZFieldValueString("Model");
                        }
                        else
                        {
                        //From when the model was combined with equipment number            
                            if (callResult.EquipmentNumber.Contains("(") && callResult.EquipmentNumber.Contains(")"))
                            {
                                int iStart = callResult.EquipmentNumber.IndexOf("(");
                                callResult.EquipmentModel = callResult.EquipmentNumber.Substring(iStart + 1, callResult.EquipmentNumber.IndexOf(")") - (iStart + 1));
                                callResult.EquipmentNumber = callResult.EquipmentNumber.Substring(0, iStart).Trim();
                            }
                        }
                        callResult.EquipmentSerialNumber = rs.NZFieldValueString("SerialNumber");

                        sc.ServiceCalls.Add(callResult);
                        rs.MoveNext();
                    }
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // The licence flag is read again and passed to the view.
            ViewBag.DeskTechIsEnabled = (bool)GetKeyFromSession("DeskTechIsLicensed");

            return View("ServiceCalls", sc);
        }

        
        //Adjust the Mode sent from the view, depending on the role and settings
        public int AdjustModeBasedOnRights(int iModeToCheck)
        {
            // Sets up the legacy state itself and does not clear it; when called from
            // ServiceCalls, that action's finally block clears it.
            InitLegacyEInfoState();
            bool HasSCWebUserRights = Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICEHIST);
            int iRetSearchMode;

            bool bCallsOnHold = Globals.Configuration.GetOptionBool("SC_CallsOnHoldShow");
            bool bCallsCleared = Globals.Configuration.GetOptionBool("SC_CallsClearedShow");
            bool bCallsInvoiced = Globals.Configuration.GetOptionBool("SC_CallsInvoicedShow");
 
                // History is kept only with the service-history right; any other requested mode
                // passes through unchanged. Example: a user without the right who last viewed
                // Dispatched and asks for History gets Dispatched.
                iRetSearchMode = HasSCWebUserRights || iModeToCheck != ServiceCallListMode.History ? iModeToCheck : _iLastServiceMode; 
            
                // A mode whose status group is hidden by configuration is replaced by the last
                // mode, for example Invoiced when SC_CallsInvoicedShow is off.
                if ((iRetSearchMode == ServiceCallListMode.Cleared && !bCallsCleared) ||
                    (iRetSearchMode == ServiceCallListMode.Invoiced && !bCallsInvoiced) ||
                    (iRetSearchMode == ServiceCallListMode.OnHold && !bCallsOnHold))
                {
                    iRetSearchMode = _iLastServiceMode;
                }        
          return iRetSearchMode;
        }


        /// <summary>
        /// Paged service-call list for one mode. PageInfo.Mode keeps the mode as requested, while
        /// the query uses the mode returned by AdjustModeBasedOnRights.
        /// </summary>
        public ActionResult ServiceCalls(int Mode, int CurPage = 1, int PageSize = 10)
        {
            ServiceCallList sc = new ServiceCallList();
            sc.PageInfo.ItemsPerPage = PageSize;
            sc.PageInfo.CurrentPage = CurPage;
            sc.PageInfo.Mode = Mode;

            Mode = AdjustModeBasedOnRights(Mode);

            try
            {
                InitLegacyEInfoState();
                int customerID, locationID, features;
                // Without the SERVICE right the action returns null, which MVC sends as an empty
                // response.
                if (!Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE, out customerID, out locationID, out features)) return null;


                SQLString sql = new DG.DB.SQLString();
                // SetNormalState turns off canceled inclusion and the mix flag and drops the saved
                // filter, so opening a list ends the state set by the equipment pages.
                SetNormalState();

                switch (Mode)
                {
                    case ServiceCallListMode.Cleared:
                        // Cleared and Invoiced put their status list inline as a SQL string
                        // literal; the doubled quotes make the procedure receive 'C','CMP','OKB'
                        // (or 'I'), the same text stored in _sServiceFilter.
                        sql.Append("EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], '''C'',''CMP'',''OKB''', '',[@CurPage], [@PageSize]");
                        sql.addInt("@CustomerID", customerID);
                        sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
                        sql.addInt("@CurPage", sc.PageInfo.CurrentPage);
                        sql.addInt("@PageSize", sc.PageInfo.ItemsPerPage);
                        _sServiceFilter = "'C','CMP','OKB'";
                        sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALLS_CLEARED;
                        break;
                    case ServiceCallListMode.Invoiced:
                        sql.Append("EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], '''I''', '',[@CurPage], [@PageSize]");
                        sql.addInt("@CustomerID", customerID);
                        sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
                        sql.addInt("@CurPage", sc.PageInfo.CurrentPage);
                        sql.addInt("@PageSize", sc.PageInfo.ItemsPerPage);
                        _sServiceFilter = "'I'";
                        sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALL_INVOICED;
                        break;
                    // The single-status modes bind their code as a parameter and store the same
                    // code as the session filter, which ServiceCall later checks calls against.
                    case ServiceCallListMode.Pending:
                        sql.Append("EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], [@StatusFilter], '',[@CurPage], [@PageSize]");
                        sql.addInt("@CustomerID", customerID);
                        sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
                        sql.addString("@StatusFilter", "'P'");
                        sql.addInt("@CurPage", sc.PageInfo.CurrentPage);
                        sql.addInt("@PageSize", sc.PageInfo.ItemsPerPage);
                        _sServiceFilter = "'P'";
                        sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALL_PENDING;
                        break;
                    case ServiceCallListMode.Dispatched:
                        sql.Append("EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], [@StatusFilter], '',[@CurPage], [@PageSize]");
                        sql.addInt("@CustomerID", customerID);
                        sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
                        sql.addString("@StatusFilter", "'D'");
                        sql.addInt("@CurPage", sc.PageInfo.CurrentPage);
                        sql.addInt("@PageSize", sc.PageInfo.ItemsPerPage);
                        _sServiceFilter = "'D'";
                        sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALL_DISPATCHED;
                        break;
                    case ServiceCallListMode.Scheduled:
                        sql.Append("EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], [@StatusFilter], '',[@CurPage], [@PageSize]");
                        sql.addInt("@CustomerID", customerID);
                        sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
                        sql.addString("@StatusFilter", "'S'");
                        sql.addInt("@CurPage", sc.PageInfo.CurrentPage);
                        sql.addInt("@PageSize", sc.PageInfo.ItemsPerPage);
                        _sServiceFilter = "'S'";
                        sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALL_SCHEDULED;
                        break;
                    case ServiceCallListMode.OnHold:
                        sql.Append("EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], [@StatusFilter], '',[@CurPage], [@PageSize]");
                        sql.addInt("@CustomerID", customerID);
                        sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
                        sql.addString("@StatusFilter", "'H'");
                        sql.addInt("@CurPage", sc.PageInfo.CurrentPage);
                        sql.addInt("@PageSize", sc.PageInfo.ItemsPerPage);
                        _sServiceFilter = "'H'";
                        sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALL_ON_HOLD;
                        break;
                    // History and any unknown mode use the full filter from SetFilterString(true),
                    // which includes canceled calls only if _bIncludeCanceled is set; after
                    // SetNormalState above it is false. Mode is forced to History so an unknown
                    // value is remembered as History.
                    case ServiceCallListMode.History:
                    default:

                        _sServiceFilter = SetFilterString(true);
                        sql.Append("EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], [@StatusFilter], '',[@CurPage], [@PageSize]");
                        sql.addInt("@CustomerID", customerID);
                        sql.addBool("@IsMasterMode", Globals.Environment.Session.IsMasterMode);
                        sql.addString("@StatusFilter", _sServiceFilter);
                        sql.addInt("@CurPage", sc.PageInfo.CurrentPage);
                        sql.addInt("@PageSize", sc.PageInfo.ItemsPerPage);
                        sc.ListTitle = DaltaVik.CustomerUI.Resources.ResStrings.SERVICE_CALL_HISTORY;
                        Mode = ServiceCallListMode.History;
                        break;
                }
                // Stored after the switch, so the remembered mode is the one actually shown.
                _iLastServiceMode = Mode;

                DG.DB.Results rs;
                bool fAttach = false;
                int iAttach = 0;
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs))
                {
                    // The procedure returns a second result table whose first row holds
                    // TotalCount, which the pager uses as the total item count.
                    sc.PageInfo.TotalItems = Convert.ToInt32(rs._InternalRs.Tables[1].Rows[0]["TotalCount"].ToString());
                    while (rs.HasMoreRecords())
                    {
                        ServiceCall callResult = new ServiceCall();
                        int ItemID = rs.NZFieldValueInt("ItemID");
                        // Rows for an item (ItemID above 0) take their number from the Item column
                        // instead of EquipmentNumber.
                        callResult.EquipmentNumber = rs.NZFieldValueString(ItemID > 0 ? "Item" : "EquipmentNumber");
                        callResult.CallID = rs.NZFieldValueID("CallID");
                        callResult.CallNumber = rs.NZFieldValueString("CallNumber");
                        string strCaller = "";
                        string strPhone = "";
                        string strEmail = "";
                        GetCallerFields(rs.NZFieldValueString("Caller"), ref strCaller, ref strPhone, ref strEmail);
                        callResult.Caller = strCaller;
                        callResult.Phone = strPhone;
                        callResult.Email = strEmail;
                        callResult.OpenDate = DateTime.Parse(rs.NZFieldValueString("CallOpenDate"));

                        DateTime DateOfClose;
                        if (DateTime.TryParse(rs.NZFieldValueString("CallCloseDate"), out DateOfClose)) callResult.CloseDate = DateOfClose;

                        callResult.CallType = rs.NZFieldValueString("CallType");
                        callResult.Description = rs.NZFieldValueString("Description");
                        callResult.Status = GetStatusString(rs.NZFieldValueString("Status"));


                        if (rs.NZFieldValueInt("ShowEstDate") == 1)
                        {
                            callResult.EstimatedDate = DateTime.Parse(rs.NZFieldValueString("CallEstDate"));
                        }
                        else
                        {
                            callResult.EstimatedDate = DateTime.MinValue;
                        }
                        callResult.Address = rs.NZFieldValueString("Address");
                        callResult.City = rs.NZFieldValueString("City");
                        callResult.State = rs.NZFieldValueString("State");
                        callResult.Zip = rs.NZFieldValueString("Zip");
                        callResult.Country = rs.NZFieldValueString("Country");
                        callResult.CustomerNumber = rs.NZFieldValueString("CustomerNumber");
                        callResult.CustomerName = rs.NZFieldValueString("CustomerName");
                        callResult.PONumber = rs.NZFieldValueString("PONumber");

                        //User fields
                        string label1 = rs.NZFieldValueString("UserField1Label");
                        string value1 = rs.NZFieldValueString("UserField1Value");
                        string label2 = rs.NZFieldValueString("UserField2Label");
                        string value2 = rs.NZFieldValueString("UserField2Value");

                        // If the call row carries either user-field label, both label/value pairs
                        // come from the row. Otherwise the labels come from the UserField1 and
                        // UserField2 application settings, and the values are empty.
                        if (!String.IsNullOrEmpty(label1) || !String.IsNullOrEmpty(label2))
                        {
                            //equipment label/value overrides
                            callResult.UserField1Label = label1;
                            callResult.UserField1Value = value1;
                            callResult.UserField2Label = label2;
                            callResult.UserField2Value = value2;
                        }
                        else
                        {
                            //use global config labels and set values empty
                            callResult.UserField1Label = ConfigurationManager.AppSettings["UserField1"];
                            callResult.UserField2Label = ConfigurationManager.AppSettings["UserField2"];
                            callResult.UserField1Value = "";
                            callResult.UserField2Value = "";
                        }
                        
                        // As in ServiceCallSearch, notes load only when licensed, and the
                        // attachment limit is read once per page.
                        if ((bool)GetKeyFromSession("DeskTechIsLicensed"))
                        {
                            callResult.CallNotes.LoadUnreadForCall(callResult.CallID, false, Globals.Environment.Constants.enmRightsFeatures.SERVICE);
                            if (!fAttach)
                            {
                                iAttach = callResult.CallNotes.GetMaxAttachSize();
                                fAttach = true;
                            }
                            callResult.CallNotes.MaxAttachFileSize = iAttach;
                        }

                        // Uses the same model split as ServiceCallSearch: "A1 (B2)" gives model
                        // "B2" and number "A1".
                        if (!rs.FieldValueIsNull("Model"))
                        {
                            callResult.EquipmentModel = rs.NZFieldValueString("Model");
                        }
                        else
                        {
                        //From when the model was combined with equipment number            
                            if (callResult.EquipmentNumber.Contains("(") && callResult.EquipmentNumber.Contains(")"))
                            {
                                int iStart = callResult.EquipmentNumber.IndexOf("(");
                                callResult.EquipmentModel = callResult.EquipmentNumber.Substring(iStart + 1, callResult.EquipmentNumber.IndexOf(")") - (iStart + 1));
                                callResult.EquipmentNumber = callResult.EquipmentNumber.Substring(0, iStart).Trim();
                            }
                        }
                        callResult.EquipmentSerialNumber = rs.NZFieldValueString("SerialNumber");

                        sc.ServiceCalls.Add(callResult);
                        rs.MoveNext();
                    }
                }

            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            ViewBag.DeskTechIsEnabled = (bool)GetKeyFromSession("DeskTechIsLicensed");
            return View(sc);
        }

        /// <summary>
        /// Returns the session to the plain list state: not from the mix, canceled calls excluded,
        /// and no saved filter or mode to restore.
        /// </summary>
        public void SetNormalState()
        {
            _bAccessIsFromMix = false;
            _bIncludeCanceled = false;
            
            _sKeepServiceFilter = null;
            _iKeepServiceMode = 0;
        }

        /// <summary>
        /// Saves the current filter and mode into the keep slots, records whether the user came
        /// from the mix, turns on canceled inclusion and returns a new filter. Callers assign the
        /// result to _sServiceFilter, so the saved copy is the value from before.
        /// </summary>
        public string SetCanceledState(bool bFromMix, bool bHistoryCheckDone)
        {
            _sKeepServiceFilter = _sServiceFilter;
            _iKeepServiceMode = _iLastServiceMode;
            _bAccessIsFromMix = bFromMix;
            _bIncludeCanceled = true;
 
            return SetFilterString(bHistoryCheckDone);
        }

        /// <summary>
        /// Switches to the state that includes canceled calls, as if the history right were
        /// present, then stores the new filter and returns it.
        /// </summary>
        public string SetInboxState()
        {
            _sServiceFilter = SetCanceledState(false,true);
 
            return _sServiceFilter;

        }

        /// <summary>
        /// Builds the status list from pending, scheduled and dispatched, and adds on hold when
        /// configured. With the history right or bHistoryCheckDone, it adds canceled when
        /// _bIncludeCanceled is set, then cleared and invoiced when configured. Example: on hold
        /// and cleared shown, invoiced hidden and canceled included gives
        /// 'P','S','D','H','X','CMP','C','OKB'.
        /// </summary>
        public string SetFilterString(bool bHistoryCheckDone)
        {
            string sLocalStatusString = "'P','S','D'";  //The always show's
            bool bCallsOnHoldShow = Globals.Configuration.GetOptionBool("SC_CallsOnHoldShow");
            bool bCallsClearedShow = Globals.Configuration.GetOptionBool("SC_CallsClearedShow");
            bool bCallsInvoicedShow = Globals.Configuration.GetOptionBool("SC_CallsInvoicedShow");

            if (bCallsOnHoldShow) sLocalStatusString += ",'H'";

            if (bHistoryCheckDone || Domain.DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICEHIST))
            {
                if (_bIncludeCanceled) sLocalStatusString += ",'X'";
                if (bCallsClearedShow) sLocalStatusString += ",'CMP','C','OKB'";
                if (bCallsInvoicedShow) sLocalStatusString += ",'I'";
            }
            
            return sLocalStatusString;
        }
   
        /// <summary>
        /// Shows one service call if it is reachable under the session's current status filter;
        /// otherwise it redirects to the last list mode. It also copies the equipment contact
        /// details onto the call and stores the call ID in Globals.Environment.SCallID.
        /// </summary>
        public ActionResult ServiceCall(int id)
        {
            ServiceCall c = new ServiceCall();

            try
            {
                InitLegacyEInfoState();
                // A saved filter is restored only while canceled inclusion is off. After
                // restoring, the keep slots are emptied so the restore happens once.
                if (!_bIncludeCanceled && _sKeepServiceFilter != null)
                {
                    _sServiceFilter = _sKeepServiceFilter;
                    _iLastServiceMode = _iKeepServiceMode;
                    _sKeepServiceFilter = null;
                    _iKeepServiceMode = 0;
                }


                // The call must be reachable under the current session filter; a refused call
                // sends the user to the list in the last mode.
                if (!c.CanAccessServiceCall(id, _sServiceFilter))
                {
                    return RedirectToAction("ServiceCalls", "Service", new { Mode = _iLastServiceMode });
                }
                Models.NotificationList cn = new NotificationList();
                // Attachments are shown only when NotificationList returns a non-empty target
                // path.
                ViewBag.ShowAttachment = (cn.GetTargetPath().Length > 0);

                // Load needs the licence flag present in session, because casting a missing value
                // to bool throws.
                c.Load(id, (bool)GetKeyFromSession("DeskTechIsLicensed"));

                if (c.EquipmentID > 0)
                {
                    Equipment e = new Equipment();
                    e.EquipmentID = c.EquipmentID;
                    e.LocationIDOnCall = c.LocationID;  //Since we reached this equipment by call ID, the location could be different
                    e.Load(e.EquipmentID, id);
                    c.EquipmentContact = e.Contact;
                    c.EquipmentContactEmail = e.Email;
                    c.EquipmentContactPhone = e.ContactPhone;
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            ViewBag.DeskTechIsEnabled = (bool)GetKeyFromSession("DeskTechIsLicensed");

            // Set only after a successful load; refused or failing requests return earlier and
            // leave it unchanged.
            Globals.Environment.SCallID = id;

            return View(c);
        }

        /// <summary>
        /// Maps a status code, trimmed of spaces, to its localized name. C means cleared while CMP
        /// means completed, and an unknown code gives an empty string.
        /// </summary>
        private string GetStatusString(string abbreviation)
        {
            switch (abbreviation.Trim())
            {
                case "CMP":
                    return DaltaVik.CustomerUI.Resources.ResStrings.COMPLETED;
                case "OKB":
                    return DaltaVik.CustomerUI.Resources.ResStrings.OK_TO_INVOICE;
                case "X":
                    return DaltaVik.CustomerUI.Resources.ResStrings.CANCELED;
                case "I":
                    return DaltaVik.CustomerUI.Resources.ResStrings.INVOICED;
                case "P":
                    return DaltaVik.CustomerUI.Resources.ResStrings.PENDING;
                case "S":
                    return DaltaVik.CustomerUI.Resources.ResStrings.SCHEDULED;
                case "H":
                    return DaltaVik.CustomerUI.Resources.ResStrings.ON_HOLD;
                case "D":
                    return DaltaVik.CustomerUI.Resources.ResStrings.DISPATCHED;
                case "C":
                    return DaltaVik.CustomerUI.Resources.ResStrings.CLEARED;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Splits the Caller text on " -- " into up to three parts. The first part is the name; the
        /// second and third each become the email if they contain '@', or else the phone, after
        /// stripping non-digits and formatting. "Front Desk -- 555 0102" gives caller "Front Desk"
        /// and a phone built from "5550102". A fourth part is ignored, a later part overwrites an
        /// earlier one of the same kind, and a '|' already in the text also splits.
        /// </summary>
        private void GetCallerFields(string input, ref string caller, ref string phone, ref string email)
        {
            string[] outVal = input.Replace(" -- ", "|").Split('|');
            caller = outVal[0];
            if (outVal.Length >= 2)
            {
                if (outVal[1].Contains('@'))
                {
                    email = outVal[1];
                }
                else
                {
                    phone = DGUtils.FormatPhone(DGUtils.StripNonNumeric(outVal[1]), true);
                }
            }

            if (outVal.Length >= 3)
            {
                if (outVal[2].Contains('@'))
                {
                    email = outVal[2];
                }
                else
                {
                    phone = DGUtils.FormatPhone(DGUtils.StripNonNumeric(outVal[2]), true);
                }
            }
        }


        /// <summary>
        /// Prepares a new-call form. Without the SERVICE right it returns the view with no model;
        /// otherwise it fills the caller, blanket PO, PO requirement and customer contacts, and
        /// copies details from eqID's equipment when one is given.
        /// </summary>
        public ActionResult ServiceCallAdd(int? eqID)
        {
            ServiceCall c = new ServiceCall();

            try
            {
                InitLegacyEInfoState();
                ViewBag.HasEquipmentRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE))
                {
                    
                    return View();
                }

                c.LoadContact();
                c.PONumber = Sales.GetBlanketPO();

                c.RequirePONum = Sales.GetRequirePONum();
                c.CallerContactID = Globals.Environment.Session.ContactID;
                c.Contacts.LoadContactsForCustomer(Globals.Environment.Session.CustomerID, 0);

                // A null eqID compares as false, so the equipment block runs only for a positive
                // ID.
                if (eqID > 0)
                {
                    Equipment e = new Equipment();
                    e.EquipmentID = eqID != null ? eqID.Value : 0;
                    e.Load(e.EquipmentID,-100);
                    c.EquipmentID = e.EquipmentID;
                    c.EquipmentNumber = e.EquipmentNumber;
                    c.EquipmentDescription = e.Description;
                    c.EquipmentSerialNumber = e.SerialNumber;
                    c.CustomerName = e.CustomerName;
                    c.CustomerNumber = e.CustomerNumber;
                    c.Address = e.Address;
                    c.City = e.City;
                    c.State = e.State;
                    c.Zip = e.Zip;
                    // Remarks is prefilled with the equipment's location name.
                    c.Remarks = e.LocationName;
                    c.EquipmentContact = e.Contact;
                    c.EquipmentContactEmail = e.Email;
                    c.EquipmentContactPhone = e.ContactPhone;
                }

                //User defined fields
                c.UserField1Label = ConfigurationManager.AppSettings["UserField1"];
                c.UserField1Value = "";
                c.UserField2Label = ConfigurationManager.AppSettings["UserField2"];
                c.UserField2Value = "";
   
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            return View(c);
        }

        /// <summary>
        /// Saves a new or edited call. A call with CallID above 0 is an edit and must pass the
        /// access check under the pending-only filter 'P', so only pending calls can be changed;
        /// CallID 0 skips the check. After saving, the user goes to the history list.
        /// </summary>
        [HttpPost]
        public ActionResult ServiceCallAdd(ServiceCall sc)
        {
            try
            {
                InitLegacyEInfoState();

                if (sc.CallID > 0)
                {
                    if (!sc.CanAccessServiceCall(sc.CallID, "'P'"))
                    {
                        // A refused edit returns to the mix page or to the last list mode,
                        // depending on where the user came from.
                        return _bAccessIsFromMix ? RedirectToAction("EquipmentMix", "Service") :
                            RedirectToAction("ServiceCalls", "Service", new { Mode = _iLastServiceMode });
                    }
                }
                sc.Save((bool)GetKeyFromSession("DeskTechIsLicensed"));

            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return RedirectToAction("ServiceCalls", "Service", new { Mode = ServiceCallListMode.History });
        }

        /// <summary>
        /// Opens an existing call in the ServiceCallAdd form. Like the post, it accepts only calls
        /// reachable under the pending filter 'P'.
        /// </summary>
        public ActionResult ServiceCallEdit(int id)
        {
            ServiceCall c = new ServiceCall();

            try
            {
                InitLegacyEInfoState();

                ViewBag.HasEquipmentRights = DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT);

                if (!c.CanAccessServiceCall(id, "'P'"))
                {
                    return _bAccessIsFromMix ? RedirectToAction("EquipmentMix", "Service") :
                        RedirectToAction("ServiceCalls", "Service", new { Mode = _iLastServiceMode });
                 }

                c.Load(id, (bool)GetKeyFromSession("DeskTechIsLicensed"));
                c.RequirePONum = Sales.GetRequirePONum();

                if (c.EquipmentID > 0)
                {
                    Equipment e = new Equipment();
                    e.EquipmentID = c.EquipmentID;
                    // The equipment is loaded with the call's ID as the second Load argument, and
                    // its location name again goes into Remarks.
                    e.Load(e.EquipmentID, c.CallID);
                    c.Remarks = e.LocationName;
                    c.EquipmentContact = e.Contact;
                    c.EquipmentContactEmail = e.Email;
                    c.EquipmentContactPhone = e.ContactPhone;
                }
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            return View("ServiceCallAdd", c);
        }

        /// <summary>
        /// Returns the equipment's service history as JSON, full or not according to
        /// GetFullHistory; an ApplicationException returns a redirect instead.
        /// </summary>
        public ActionResult ServiceHistory(int EquipmentID, bool GetFullHistory)
        {
            Equipment c = new Equipment();
       
            try
            {
                InitLegacyEInfoState();
                c.GetServiceHistory(EquipmentID, GetFullHistory);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(c.ServiceHistory, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the service history count as a JSON string, as MeterHistoryCount does.
        /// </summary>
        public ActionResult ServiceHistoryCount(int EquipmentID)
        {
            Equipment c = new Equipment();
            int iCount = 0;
            try
            {
                InitLegacyEInfoState();
                iCount = c.GetServiceHistoryCount(EquipmentID);
            }
            catch (ApplicationException aex)
            {
                string strError = aex.Message;
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(iCount.ToString(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves an equipment's primary note and answers with a localized JSON message: status 200
        /// on success, 500 on any exception, including a refused access.
        /// </summary>
        [HttpPost]
        public JsonResult SavePrimaryNote(string equipmentNumber, string note)
        {
            try
            {
                InitLegacyEInfoState();
                // Only a note of the session's customer's equipment.
                SQLString find = new SQLString("EquipmentNumber = [@EquipmentNumber]");
                find.addString("@EquipmentNumber", equipmentNumber);
                // The equipment number is resolved to its EquipmentID in SCEquipments, and
                // CanAccessEquipment decides. A refusal throws with NO_RIGHTS_FOR_THIS_LOCATION,
                // which the catch turns into the 500 answer.
                if (!new Equipment().CanAccessEquipment(DG.DB.Connection.GetSingleDBValueNZInt("EquipmentID", "SCEquipments", find.getSQLString())))
                    throw new ApplicationException(DaltaVik.CustomerUI.Resources.ResErrors.NO_RIGHTS_FOR_THIS_LOCATION);
                SQLString sql = new DG.DB.SQLString();
                DG.DB.Results rs;
                // Bare line feeds sent by the browser become the platform newline before saving.
                string update = note.Replace("\n", System.Environment.NewLine);
                sql.Append("EXEC einfo_AssetMngmt_SetPrimaryNote [@equipmentNumber], [@primaryNote], [@creatorId], [@updatorId]");
                sql.addString("@equipmentNumber", equipmentNumber);
                sql.addString("@primaryNote", update);
                sql.addString("@creatorId", "admin");
                sql.addString("@updatorId", "admin");
                DG.DB.Connection.ExecuteSQLStringWithRs(sql, out rs);

                // The 200 answer follows whenever no exception was thrown above.
                Response.StatusCode = 200;
                return Json(DaltaVik.CustomerUI.Resources.ResStrings.EQUIPMENT_PRIMARY_NOTE_SAVE_MSG, JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                var strError = e.Message;
                Response.StatusCode = 500;
                return Json(DaltaVik.CustomerUI.Resources.ResErrors.EQUIPMENT_PRIMARY_NOTE_ERROR_MSG, JsonRequestBehavior.AllowGet);
            }
            finally
            {
                ClearLegacyEInfoState();
            }
        }

    }
}
