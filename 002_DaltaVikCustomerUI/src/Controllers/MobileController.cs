/*
 * Serves the mobile and QR-code side of the customer portal: equipment lists and detail, meter
 * readings, service calls, supply orders, login and the user profile. Most GET actions follow the
 * same path: apply the browser's languages to the UI, validate the encrypted key with
 * CheckEncryption (which also yields a customer ID), redirect to Login if sign-in is required,
 * then load models between InitLegacyEInfoState and ClearLegacyEInfoState in a try/finally. QRScan
 * builds the key and a hash for an equipment, and Equipment checks both before showing it.
 * Failures go to the Error action with error and severity codes, and often the key and equipment
 * ID, so the error page can link back. After login, the caller is sent back to a return URL only
 * when IsApplicationUrl accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Configuration;
//---EA Library
using einfo;
using Globals;
using DG;
//---Einfo PRO Datebase
using DG.DB;
using DaltaVik.CustomerUI.Resources;
using DaltaVik.CustomerUI.Models;
using DaltaVik.CustomerUI.Domain;
using einfoAPP.Common;
using DG.EA.BL;

namespace DaltaVik.CustomerUI.Controllers
{
    /// <summary>
    /// MOBILE CONTROLLER: used to allow mobile access to certain DG capabilities
    /// </summary>
    [AllowAnonymous]
    public class MobileController : DGBaseController
    {
        //
        // GET: /Mobile/

        [Authorize]
        public ActionResult Equipments(string key, int? id)
        {
            // A GatewayController instance is created only to apply the browser's preferred
            // languages to the UI before anything is loaded or rendered.
            var gatewayController = new GatewayController();
            gatewayController.SetUILanguage(Request.UserLanguages);
            int customerID = 0;

            // The key must decrypt to the configured mobile access token; any failure sends the
            // caller to the critical unauthorized-access error page before any data is touched.
            if (!CheckEncryption(key, out customerID))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            var e = new DaltaVik.CustomerUI.Models.EquipmentList();
            try
            {
                // Legacy state is set up before the load and cleared in the finally block, so it
                // is cleared on every exit, including the return inside the catch.
                InitLegacyEInfoState();

                // Loads the list in All mode with an empty filter string.
                e.Load(EquipmentListMode.All, "", true);

                // Every mobile action validates the key again, so the view gets it to carry into
                // its links to the next mobile action.
                ViewBag.MobileAccessToken = key;

            }
            catch (System.ApplicationException ex)
            {
                // Only ApplicationException is turned into the error page; other exception types
                // leave the action after the finally block has run.
                return RedirectToAction("Error", "Mobile");
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            // The view is named explicitly, so it is found even when this action is reached under
            // another route.
            return View("Equipments", e);
        }


        /// <summary>
        /// This action is used when the user is accessing with a QR Code
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult Equipment(string key, int? id, string hValue)
        {
            // Stays 0 unless CheckEncryption reads a customer ID from the key.
            int customerID = 0;
            var gatewayController = new GatewayController();
            gatewayController.SetUILanguage(Request.UserLanguages);

            // The hash is checked before the key. QRScan hashes the equipment ID together with the
            // URL-encoded key, but model binding hands this action the decoded key, so it is
            // encoded again here to rebuild the same input. A missing id is hashed as 0.
            if (!UIHash.ValidateSha256Hash(hValue, id.GetValueOrDefault(), HttpUtility.UrlEncode(key)))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            // The key is decrypted only after the hash matched; the customer ID it carries is 0
            // for keys built by QRScan.
            if (!CheckEncryption(key, out customerID))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            // A key with no customer does not grant anonymous access: the caller must sign in, and
            // the login page receives the full current URL so it can return here with key, id and
            // hash unchanged.
            if (customerID == 0 && !User.Identity.IsAuthenticated)
            {
                //---If the user isn't authenticated, redirect to the login page
                return RedirectToAction("Login", "Mobile", new { returnURL = Request.Url.ToString(), key = key });
            }

            // The model is created outside the try block so its EquipmentID can still be checked
            // after the finally block runs.
            var e = new DaltaVik.CustomerUI.Models.Equipment();
            // A missing id becomes 0; that equipment then fails to load and ends on an error page.
            e.EquipmentID = id.HasValue ? id.Value : 0;

            try
            {
                // Opens the connection first, then sets up legacy state; the session reads below
                // depend on both.
                InitConnection();
                InitLegacyEInfoState();
                // Starts at 0 and keeps that value if reading the session contact throws.
                int contactID = 0;
                // Reading the session contact is guarded because it can throw; any exception
                // leaves contactID at 0.
                try
                {
                    contactID = Globals.Environment.Session.ContactID;
                }
                catch (Exception ex)
                {
                    contactID = 0;
                }

                // Only a signed-in user whose key carried no customer reaches this block;
                // ContactEquipmentMatch checks the contact's access to the equipment and returns
                // the equipment's customer through its out parameter.
                if (customerID == 0 && User.Identity.IsAuthenticated)
                {
                    //If the user is authenticated but doesn't have a customer id, we'll check to see if they're in 
                    //someone else's contact list
                    if (!e.ContactEquipmentMatch(e.EquipmentID, contactID, out customerID))
                    {
                        //This contact doesn't have rights to view the Equipment
                        return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.EquipNotMatchedWithCustomer, severityCode = SeverityCodes.Critical });
                    }

                    // When the equipment belongs to a customer other than the session's current
                    // one, the session customer is switched so the loads below run for the
                    // equipment's customer.
                    if (customerID != Globals.Environment.Session.CustomerID)
                    {
                        //We need to change the Customer Login
                        DBSession.Set("CustomerID", customerID.ToString());
                    }
                }

                // Fallback for when no customer was found yet: both contact and customer are taken
                // from the session, replacing the contactID read above. For example, with a key
                // customer of 0 and a match that returned 42, this block is skipped and 42 is
                // used.
                if(customerID <= 0)
                {
                    contactID = Globals.Environment.Session.ContactID;
                    customerID = Globals.Environment.Session.CustomerID;
                }

                //---When coming from a QR code, we'll make sure the user is authenticated together with the features they are
                //   able to see
                einfo.Contact.CreateLoginSession(contactID, customerID);
                // Each of these two lines ORs one feature bit into the session's current feature
                // mask and writes the result back as a decimal string.
                DBSession.Set("Features", (Globals.Environment.Session.FeatureMask | (int)Globals.Environment.Constants.enmRightsFeatures.EQUIPMENT).ToString());
                DBSession.Set("Features", (Globals.Environment.Session.FeatureMask | (int)Globals.Environment.Constants.enmRightsFeatures.SERVICE).ToString());

                // Loads the equipment by ID, with -100 as the second argument, the same value the
                // ServiceCall and SupplyOrder actions pass.
                e.Load(e.EquipmentID, -100);

                // An empty equipment number after the load means the ID in the code matched
                // nothing; this is reported as a warning, not a critical error.
                if (e.EquipmentNumber == "")
                {
                    //---Looking for an Equipment ID that doesn't exist
                    return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.TheInformationReferencedInTheScannedCodeDoesNotMatch, severityCode = SeverityCodes.Warning });
                }

                // Three site options decide which mobile features (meter reads, service calls,
                // sales orders) the view offers for this equipment.
                e.AllowMobileMeters = Globals.Configuration.GetOptionBool("EnableMobileMeterReads");
                e.AllowMobileService = Globals.Configuration.GetOptionBool("EnableMobileServiceCalls");
                e.AllowMobileSales = Globals.Configuration.GetOptionBool("EnableMobileSalesOrders");

                // The customer name is shown as the page heading, and the key is kept for the
                // view's links.
                ViewBag.CustomerName = e.CustomerName;
                // The view needs the key because each of its links leads to a mobile action that
                // validates the key again.
                ViewBag.MobileAccessToken = key;

            }
            catch (System.ApplicationException ex)
            {
                // A failed load ends on the generic error page with no codes.
                return RedirectToAction("Error", "Mobile");
            }
            finally
            {
                // The finally block clears legacy state whether the action returns from inside the
                // try block or continues below.
                ClearLegacyEInfoState();
            }

            // Final guard: only a positive equipment ID renders the view; anything else ends on
            // the generic error page.
            if (e.EquipmentID > 0)
            {
                return View(e);
            }
            else
            {
                return RedirectToAction("Error", "Mobile");
            }
        }

        /// <summary>
        /// This is an authenticated action used when a user scans a QR label
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Authorize]
        public ActionResult QRScan(string id)
        {
            // The connection is needed for the equipment-number lookup below.
            InitConnection();

            //Get the encryption token to show in fields or navigation URL's
            string key = ConfigurationManager.AppSettings["MobileAccessToken"];

            //This is necessary to decrypt it properly
            key += ":0";//0 is for Customer ID 
            // Encrypt uses the same "QRCodeAccess" argument that CheckEncryption passes to
            // Decrypt, so the two must change together. The result is URL-encoded because the hash
            // is built from that encoded form.
            var utils = new DGUtils();
            var encrypted = HttpUtility.UrlEncode(utils.Encrypt(key, "QRCodeAccess"));

            //With the QRCode, we need to pass the EquipmentID. However, we need to get the
            //ID from the EquipmentNumber
            var fetchString = new SQLString("SELECT EquipmentID FROM SCEquipments WHERE EquipmentNumber = [@Key]");
            // The scanned equipment number is bound as a parameter instead of being pasted into
            // the SQL text.
            fetchString.addString("@Key", id);

            // Filled only when the query runs successfully.
            Results r;
            // Stays 0 when the query fails or returns no matching row, which the check below
            // reports as not found.
            int equipmentID = 0;//Equipment ID
            // The ID is read only when the query ran; otherwise equipmentID keeps its initial 0.
            if (Connection.ExecuteSQLStringWithRs(fetchString, out r))
            {
                // Reads the EquipmentID column from the first result row.
                equipmentID = r.NZFieldValueInt("EquipmentID");
            }

            // No equipment with this number was found, so the scan is reported as a critical
            // not-found error.
            if(equipmentID == 0)
            {
                //Equipment Not Found
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.EquipmentRequestNotFound, severityCode = SeverityCodes.Critical });
            }

            //Generate the hash
            string hash = UIHash.CreateSha256Hash(equipmentID, encrypted);

            // The key is passed decoded because route generation encodes query values itself;
            // Equipment encodes it again before checking the hash, so both sides hash the same
            // string.
            return RedirectToAction("Equipment", "Mobile", new { key = HttpUtility.UrlDecode(encrypted), id = equipmentID, hValue = hash });
        }

        /// <summary>
        /// This action returns the list of "meterable" equipments
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult Meters(string key, int? id, string eq = "")
        {
            // Stays 0 unless the key carries a customer ID.
            int customerID = 0;
            var gatewayController = new GatewayController();
            gatewayController.SetUILanguage(Request.UserLanguages);

            // Same key validation as the other mobile GET actions; an invalid key never reaches
            // the database.
            if (!CheckEncryption(key, out customerID))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            // The connection is opened before the site option below is read.
            InitConnection();

            // Sign-in is required only when this site option is on; otherwise a caller with a
            // valid key continues anonymously.
            if (Globals.Configuration.GetOptionBool("RequireAuthenticationForMobileMeterReads") && !User.Identity.IsAuthenticated)
            {
                //If configured, we need to redirect to the login screen
                return RedirectToAction("Login", "Mobile", new { returnURL = Request.Url.ToString(), key = key });
            }

            // A key with no customer (0 or less) falls back to the session's customer, so a
            // signed-in user sees their own meterable equipment.
            if (customerID <= 0)
            {
                //---In this case, we're viewing all of the Users meterable equipments
                customerID = Globals.Environment.Session.CustomerID;
            }

            // Declared outside the try block because the view is returned after the finally block.
            DaltaVik.CustomerUI.Models.EquipmentList equipments = new DaltaVik.CustomerUI.Models.EquipmentList();

            try
            {
                // Legacy state must exist before the location change and the rights check below.
                InitLegacyEInfoState();

                // Switches the legacy context to the chosen customer before the rights check and
                // the load, so both apply to that customer.
                einfo.Customer.ChangeLocation(customerID);
                //---Check permissions if the user is authenticated
                int reserved1, reserved2, reserved3;
                // Rights are checked only for signed-in users; anonymous callers admitted by the
                // key skip this check.
                if (User.Identity.IsAuthenticated && !DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.METERS, out reserved1, out reserved2, out reserved3))
                {
                    return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.InsufficientRights, severityCode = SeverityCodes.Critical });
                }

                // ORs the METERS bit into the session's current feature mask and stores the result
                // as a decimal string.
                DBSession.Set("Features", (Globals.Environment.Session.FeatureMask | (int)Globals.Environment.Constants.enmRightsFeatures.METERS).ToString());

                //---Load the list of "meterable" equipments
                equipments.LoadForMeters(EquipmentMeterListMode.Search, eq);

                // An empty list is reported on the error page at Info severity, with the key and
                // id passed as route values so the page can offer a way back.
                if (equipments.Equipments.Count == 0)
                {

                    // Set before the redirect, mirroring the ViewBag values used when the view is
                    // rendered.
                    ViewBag.MobileAccessToken = key;


                    // The requested id is also passed to the error page as a route value in the
                    // redirect below.
                    ViewBag.EquipmentID = id;

                    //---If there are no "meterable" equipments, let the user know
                    return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.NotSetUpForMeterReads, severityCode = SeverityCodes.Info, key = key, id = id });
                }

                //---Read the equipment for the top name
                ViewBag.CustomerName = equipments.Equipments[0].CustomerName;
                // The heading and equipment ID come from the first equipment in the list.
                ViewBag.MobileAccessToken = key;

                // The first equipment's ID becomes the page's current equipment.
                ViewBag.EquipmentID = equipments.Equipments[0].EquipmentID;

            }
            catch (System.ApplicationException ex)
            {
                // A load failure ends on the generic error page, after legacy state is cleared in
                // the finally block.
                return RedirectToAction("Error", "Mobile");
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns above.
                ClearLegacyEInfoState();
            }

            // Reached only when at least one meterable equipment was loaded.
            return View(equipments);
        }

        /// <summary>
        /// This action is displayed when the user is coming through a Mobile QR code. Shows a minimized
        /// version of equipment service call activities. Itmes are not clickable by default
        /// </summary>
        /// <param name="key"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult ServiceCall(string key, int? id)
        {
            // Stays 0 unless the key carries a customer ID.
            int customerID = 0;
            var gatewayController = new GatewayController();
            gatewayController.SetUILanguage(Request.UserLanguages);

            // The key is validated before any connection is opened.
            if (!CheckEncryption(key, out customerID))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            // Opened before the site option that may require sign-in is read.
            InitConnection();

            //---CHeck to see if the Customer requires authentication to access service calls
            if (Globals.Configuration.GetOptionBool("RequireAuthenticationForMobileServiceCalls") && !User.Identity.IsAuthenticated)
            {
                //If configured, we need to redirect to the login screen
                return RedirectToAction("Login", "Mobile", new { returnURL = Request.Url.ToString(), key = key });
            }

            // A key with no customer falls back to the session's customer.
            if (customerID <= 0)
            {
                customerID = Globals.Environment.Session.CustomerID;
            }

            //--If the user is authenticated we'll always use the Auth Contact
            //  If not, then it's through QR code and the user was redirected to the
            //  login page (change contact if required depending on configuration) it'll have a switched contact
            int contactID = 0;
            // Reading the session contact may throw; the empty catch keeps contactID at 0 in that
            // case.
            try
            {
                contactID = Globals.Environment.Session.ContactID;
            }
            catch (Exception ex) { }

            // The service call model is filled from the loaded equipment below and becomes the
            // view's model.
            DaltaVik.CustomerUI.Models.ServiceCall call = new DaltaVik.CustomerUI.Models.ServiceCall();
            // A missing id gives EquipmentID 0.
            DaltaVik.CustomerUI.Models.Equipment e = new DaltaVik.CustomerUI.Models.Equipment();
            // A missing id becomes 0.
            e.EquipmentID = id.HasValue ? id.Value : 0;

            try
            {
                // Legacy state is set up before the location change, the rights check and every
                // load.
                InitLegacyEInfoState();

                // The legacy context is moved to the customer before the rights check and the
                // loads.
                einfo.Customer.ChangeLocation(customerID);
                //---Check permissions if the user is authenticated
                int reserved1, reserved2, reserved3;
                // As in Meters, rights are checked only for signed-in users.
                if (User.Identity.IsAuthenticated && !DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SERVICE, out reserved1, out reserved2, out reserved3))
                {
                    return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.InsufficientRights, severityCode = SeverityCodes.Critical });
                }

                // ORs the SERVICE bit into the session's current feature mask.
                DBSession.Set("Features", (Globals.Environment.Session.FeatureMask | (int)Globals.Environment.Constants.enmRightsFeatures.SERVICE).ToString());

                //Load the contact inforamtion
                call.LoadContact();

                // Loads the equipment with the same -100 second argument used by the other
                // equipment loads.
                e.Load(e.EquipmentID, -100);

                //This RMA information is not tied to an RMA number, this is a new service call
                call.CallerContactID = Globals.Environment.Session.ContactID;
                // The contact list is loaded for the session's customer, which the location change
                // above may have set.
                call.Contacts.LoadContactsForCustomer(Globals.Environment.Session.CustomerID, 0);

                // The equipment's identity, address and contact details are copied onto the call
                // so the form opens pre-filled. LocationName goes into Remarks.
                call.EquipmentID = e.EquipmentID;
                call.EquipmentNumber = e.EquipmentNumber;
                call.EquipmentDescription = e.Description;
                call.EquipmentSerialNumber = e.SerialNumber;
                call.CustomerName = e.CustomerName;
                call.CustomerNumber = e.CustomerNumber;
                call.Address = e.Address;
                call.City = e.City;
                call.State = e.State;
                call.Zip = e.Zip;
                call.Remarks = e.LocationName;
                call.EquipmentContact = e.Contact;
                call.EquipmentContactEmail = e.Email;
                call.EquipmentContactPhone = e.ContactPhone;                
                // The blanket PO number and whether a PO number is required both come from the
                // sales settings of the current legacy context.
                call.PONumber = einfo.Sales.GetBlanketPO();
                call.RequirePONum = einfo.Sales.GetRequirePONum();

                // The page heading and links use the customer name, the key and the equipment ID.
                ViewBag.CustomerName = e.CustomerName;
                ViewBag.MobileAccessToken = key;

                ViewBag.EquipmentID = e.EquipmentID;

            }
            catch (System.ApplicationException ex)
            {
                // A failed load ends on the generic error page.
                return RedirectToAction("Error", "Mobile");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // The view's model is the pre-filled service call, not the equipment.
            return View(call);
        }

        /// <summary>
        /// This action is used when the user saves a Service Call coming through the mobile QR code
        /// </summary>
        /// <param name="key"></param>
        /// <param name="serviceCall"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult ServiceCall(string key, DaltaVik.CustomerUI.Models.ServiceCall serviceCall)
        {
            // Connection and legacy state are set up inside the try block so the finally block
            // always clears the state.
            try
            {
                InitConnection();
                InitLegacyEInfoState();

                // The cast requires the session value under "DeskTechIsLicensed" to be a boxed
                // bool; any other value throws, and that exception is not an ApplicationException,
                // so the catch below does not handle it.
                serviceCall.Save((bool)GetKeyFromSession("DeskTechIsLicensed"));
            }
            catch (System.ApplicationException ex)
            {
                // A failed save ends on the generic error page.
                return RedirectToAction("Error", "Mobile");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // Success also goes through the Error action, with the OK severity and a success code,
            // passing the equipment ID and key so the page can lead back to the equipment.
            return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.ServiceCallEntrySuccessful, severityCode = SeverityCodes.OK, id = serviceCall.EquipmentID, key = key });
        }

        /// <summary>
        /// For certain equipments, used for mobile sales orders
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult SupplyOrder(string key, int id, int eqID)
        {
            // Stays 0 unless the key carries a customer ID.
            int customerID = 0;
            var gatewayController = new GatewayController();
            gatewayController.SetUILanguage(Request.UserLanguages);

            // Key validation comes before the sign-in check.
            if (!CheckEncryption(key, out customerID))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            // Unlike Meters and ServiceCall, supply orders always require sign-in, whatever the
            // site options.
            if (!User.Identity.IsAuthenticated)
            {
                return RedirectToAction("Login", "Mobile", new { returnURL = Request.Url.ToString(), key = key });
            }

            // Declared outside the try block because the view is returned after the finally block.
            DaltaVik.CustomerUI.Models.SalesOrder order = new DaltaVik.CustomerUI.Models.SalesOrder();
            DaltaVik.CustomerUI.Models.Equipment equipment = new DaltaVik.CustomerUI.Models.Equipment();
            // eqID is the equipment for the page context; id is the sales order.
            equipment.EquipmentID = eqID;

            try
            {
                // Connection and legacy state come first because the location change and rights
                // check depend on them.
                InitConnection();
                InitLegacyEInfoState();

                //---For mobile purposes, supply orders are placed on behalf of the users associated
                //   with the equipment
                if (customerID <= 0)
                {
                    // A key with no customer falls back to the session's customer.
                    customerID = Globals.Environment.Session.CustomerID;
                }


                // The legacy context is moved to this customer before the rights and order-access
                // checks.
                einfo.Customer.ChangeLocation(customerID);
                //---Check permissions if the user is authenticated
                int reserved1, reserved2, reserved3;
                // Because unauthenticated callers were redirected above, the IsAuthenticated part
                // is always true here, and the SALES right is always checked.
                if (User.Identity.IsAuthenticated && !DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SALES, out reserved1, out reserved2, out reserved3))
                {
                    return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.InsufficientRights, severityCode = SeverityCodes.Critical });
                }

                // An existing order (id > 0) must pass CanAccessSalesOrder; an id of 0 or less
                // skips this check.
                if (id > 0 && !order.CanAccessSalesOrder(id))
                {
                    //---Security: Make sure the user can view the Sales Order
                    return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
                }

                // Loads the order by id, passing true as the second argument.
                order.Load(id, true);

                // The equipment is loaded only for its customer name and context.
                equipment.Load(equipment.EquipmentID, -100);

                // The page heading, the key and the equipment ID are passed on to the view.
                ViewBag.CustomerName = equipment.CustomerName;
                ViewBag.MobileAccessToken = key;
                // The query's eqID is used directly, not the ID of the loaded equipment.
                ViewBag.EquipmentID = eqID;

            }
            catch (System.ApplicationException ex)
            {
                // A failure ends on the generic error page.
                return RedirectToAction("Error", "Mobile");
            }
            finally
            {
                // Legacy state is cleared whether or not the action returned early.
                ClearLegacyEInfoState();
            }
            // The view is named explicitly and gets the loaded order.
            return View("SupplyOrder", order);
        }

        /// <summary>
        /// This action is used when the SalesOrder is saved from the Mobile side. After its been
        /// submitted, redirect back to the equipments page
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult SupplyOrder(string key)
        {
            // Only sets up and clears legacy state; the form data is not read in this action.
            try
            {
                // Any ApplicationException here ends on the generic error page.
                InitLegacyEInfoState();
            }
            catch (System.ApplicationException ex)
            {
                // The generic error page, with no codes attached.
                return RedirectToAction("Error", "Mobile");
            }
            finally
            {
                // Runs even when the try block succeeds.
                ClearLegacyEInfoState();
            }

            // Unless an ApplicationException occurred, the caller lands on the equipment list with
            // the same key and id 0.
            return RedirectToAction("Equipments", "Mobile", new { key = key, id = 0 });
        }


        /// <summary>
        /// First check for encryption (if the page was accessed through a mobile device (QR code)
        /// </summary>
        /// <param name="returnURL"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public ActionResult Login(string returnURL, string key = "")
        {
            // Stays 0 unless the key carries a customer ID.
            int customerID = 0;
            var gatewayController = new GatewayController();
            gatewayController.SetUILanguage(Request.UserLanguages);

            // Even the login page needs a valid key, so only callers that came through a mobile
            // link can reach it.
            if (!CheckEncryption(key, out customerID))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            try
            {
                // Connection errors are ignored so the login form still renders.
                InitConnection();
            }
            catch (Exception ex) { }

            // The return URL and key are kept for the form so the POST receives them back.
            ViewBag.ReturnUrl = returnURL;
            ViewBag.Key = key;
            // The title comes from localized resources.
            ViewBag.Title = ResStrings.LOG_IN;


            // A new, empty LoginModel fills the form.
            return View(new LoginModel());
        }

        /// <summary>
        /// On Mobile login, after the Account has logged in, send them back to the Mobile welcome
        /// page after making sure the accessed URL is a mobile one
        /// </summary>
        /// <param name="model"></param>
        /// <param name="returnUrl"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        public ActionResult Login(LoginModel model, string returnUrl, string key)
        {
            // Any exception from the steps below is caught at the end and shown as a model error
            // on the form again.
            try
            {
                // The connection is opened before the environment is initialized for this request.
                InitConnection();

                // The legacy environment is initialized with a fresh Page object, since an MVC
                // request has none.
                Globals.Environment.Init(new System.Web.UI.Page());

                // An expiry date in the past and Expires of 0 make browsers treat the login
                // response as already stale, so it is not served from cache.
                Response.ExpiresAbsolute = DateTime.Now.Date.AddDays(-1);
                Response.Expires = 0;
                // The session language is decided before the license check and the login call.
                einfo.Utils.DetermineUserSessionLang();
                //---This will throw exceptions if licesnse fails
                Globals.Environment.CheckLicense();

                // Undefined is the starting value; Login replaces it with the actual outcome.
                einfo.Contact.LoginResult loginResult = einfo.Contact.LoginResult.Undefined;
                // The outcome of Login chooses which branch below runs.
                loginResult = einfo.Contact.Login(model.UserName, model.Password);

                // Only the password-expired, active and external-authentication branches sign the
                // user in and redirect; every other outcome falls through to show the form again.
                switch (loginResult)
                {
                    // Warns that the account is close to being locked; no sign-in happens.
                    case einfo.Contact.LoginResult.AccountAboutToBeLocked:
                        ModelState.AddModelError("", ResErrors.ACCOUNT_LOCK_WARNING);
                        break;
                    // A locked account gets a temporary password by email; only a successful send
                    // adds a message, so a failed send shows the form again with no error.
                    case einfo.Contact.LoginResult.AccountLocked:
                        if (einfo.Contact.GenerateTemporaryPasswordForLockedAccountAndSendEmail(model.UserName, ResErrors.ACCOUNT_LOCKED_STRING, ResStrings.TEMPORARY_PASSWORD_MESSAGE, ResStrings.RESET_PASSWORD_MESSAGE, ResStrings.NEW_PASSWORD_MESSAGE, ResStrings.TEMPORARY_PASSWORD_SUBJECT))
                        {
                            // This message is stored only in a local variable.
                            string successMessage = ResStrings.RESTORE_PASSWORD_SUCCESS_MSG;
                            // The message shown on the form tells the user the account is locked
                            // and an email was sent.
                            ModelState.AddModelError("", ResErrors.ACCOUNT_LOCKED_WITH_EMAIL_SEND_MESSAGE);
                        }
                        else
                        {
                            // This failure message is stored only in a local variable.
                            string failureMessage = ResStrings.RESTORE_PASSWORD_FAILURE_MSG;
                        }
                        // Falls through to show the form again.
                        break;
                    // An account that was just unlocked is told so and must log in again.
                    case einfo.Contact.LoginResult.AccountJustUnlocked:
                        ModelState.AddModelError("", ResErrors.ACCOUNT_LOCKED_MESSAGE);
                        // No sign-in happens on this branch.
                        break;
                    // An expired password is treated like an active account: the user is signed in
                    // and redirected.
                    case einfo.Contact.LoginResult.PasswordExpired:
                    case einfo.Contact.LoginResult.Active:
                        // The second argument true makes the authentication cookie persistent.
                        FormsAuthentication.SetAuthCookie(model.UserName, true);
                        einfo.DBSession.Set("Active", "1");//Tells the gateway we're logged in
                        //---All good auth is set, redirect the user to Returnurl
                        if (!string.IsNullOrEmpty(returnUrl) && IsApplicationUrl(returnUrl))
                            return Redirect(returnUrl);

                        //Redirect the user to the equipments page
                        return RedirectToAction("Equipments", "Mobile", new
                        {
                            key = key
                        });
                    // External authentication signs the user in and always continues to the
                    // profile page of the signed-in contact.
                    case einfo.Contact.LoginResult.ExternalAuthenticationSuccess:
                    // Both external-authentication outcomes are handled the same way.
                    case einfo.Contact.LoginResult.ExternalAuthenticationSuccessRequiresAssociation:

                        // Same persistent cookie as for a normal login.
                        FormsAuthentication.SetAuthCookie(model.UserName, true);
                        // Same session flag as for a normal login.
                        einfo.DBSession.Set("Active", "1");//Tells the gateway we're logged in  

                        // Starts as the configured token itself; it is replaced only when a valid
                        // return URL carries its own Key.
                        var mobileKey = ConfigurationManager.AppSettings["MobileAccessToken"];
                        //If more URL parameters show up, will need to be addedd
                        if (!string.IsNullOrEmpty(returnUrl) && IsApplicationUrl(returnUrl))
                        {
                            // The return URL is resolved against the current request URL, so a
                            // relative path becomes absolute.
                            Uri returnUri = new Uri(Request.Url, returnUrl);
                            // This condition is already known to be true here, so the key and
                            // return URL are always taken from the return URL.
                            if (!string.IsNullOrEmpty(returnUrl))
                            {
                                // Reads the Key parameter from the return URL's query; the lookup
                                // ignores case. If Key is missing, the null value makes
                                // EscapeDataString throw, and the general catch shows the
                                // unknown-error message.
                                mobileKey = Uri.EscapeDataString(HttpUtility.ParseQueryString(returnUri.Query.ToString()).Get("Key"));
                                // Also stored in TempData so the next request can read it.
                                TempData["ReturnUrl"] = returnUri.AbsoluteUri;
                            }

                            // The contact ID is parsed from the session's ContactID value; a
                            // non-numeric value throws and ends in the general catch.
                            return RedirectToAction("UserProfile", "Mobile", new
                            {
                                key = mobileKey,//used to maintain mobile settings set in the mobileaccesstoken
                                id = int.Parse(DBSession.Get("ContactID")),
                                returnUrl = returnUri.AbsoluteUri
                            });
                        }

                        // Without a usable return URL, the posted key is passed on and the return
                        // URL is empty.
                        return RedirectToAction("UserProfile", "Mobile", new
                        {
                            key = key,//used to maintain mobile settings set in the mobileaccesstoken
                            id = int.Parse(DBSession.Get("ContactID")),
                            returnUrl = ""
                        });
                    // Any other outcome is shown as wrong username or password.
                    default:
                        //---Not Processed so just pass through this default invalid credentials condition
                        ModelState.AddModelError("", ResErrors.USERNAME_PASSWORD_INCORRECT_MSG);
                        // Falls through to show the form again.
                        break;
                }
            }
            catch (DG.Exceptions.LicenseException e2)
            {
                // License failure details are shown only to local requests; remote callers see a
                // generic server-unavailable message.
                if (einfo.Utils.IsLocalRequest)
                {
                    // The exception's own message is shown for local requests.
                    ModelState.AddModelError("", e2.Message);
                }
                else
                {
                    // Remote requests get the generic server-unavailable message.
                    ModelState.AddModelError("", ResErrors.THE_SERVER_IS_UNAVAILABLE_AT_THIS_TIME);
                }
            }
            catch (Exception e)
            {
                // Any other exception shows the generic unknown-error message.
                ModelState.AddModelError("", ResErrors.UNKNOWN_ERROR_MSG);
            }

            // Return URL, key and title are set again so the form that is shown again keeps its
            // context for the next POST.
            ViewBag.ReturnUrl = returnUrl;
            ViewBag.Key = key;
            // Same localized title as the GET action.
            ViewBag.Title = ResStrings.LOG_IN;

            // If we got this far, something failed, redisplay form
            return View(model);
        }


        /// <summary>
        /// Logs the User Out
        /// </summary>
        /// <returns></returns>
        public ActionResult LogOut()
        {
            // Clears the forms authentication cookie; no session values are changed in this
            // action.
            FormsAuthentication.SignOut();

            // Renders the logout view.
            return View();
        }


        /// <summary>
        /// Every parameter has a default, so the action also works when called with no route
        /// values.
        /// </summary>
        [AllowAnonymous]
        public ActionResult Error(int errorCode = 0, int severityCode = 0, string key = "", int id = 0)
        {
            // The error and severity codes are copied onto the model for the view.
            DaltaVik.CustomerUI.Models.Error m = new DaltaVik.CustomerUI.Models.Error();
            m.ErrorID = errorCode;
            // Severity 0 is used when none was given.
            m.SeverityID = severityCode;

            //---This is necessary because mobile does not depend on a Session Contact ID (This is how the rest of gateway retains customer information)
            ViewBag.MobileAccessToken = key;
            // An id of 0 is used when no equipment was given.
            ViewBag.EquipmentID = id;

            // The name of the signed-in user, if any, is passed to the view.
            m.LoggedInUser = User.Identity.Name;

            // Renders the error view with the filled model.
            return View(m);
        }

        /// <summary>
        /// Restores the users password
        /// </summary>
        /// <param name="EmailAddress">E-mail address of the user</param>
        /// <returns>A JSON array with the failure flag and the status message.</returns>
        [AllowAnonymous]
        public ActionResult RestorePassword(string EmailAddress)
        {
            // Two slots: [0] is a failure flag written as bool text ("False" means the email went
            // out), [1] is the localized message.
            string[] sendActivationStatus = new string[2];

            try
            {
                // The connection must be open before the password reset runs.
                InitConnection();

                // Reset the users password by sending a new temporary password via email.
                if (einfo.Contact.GenerateTemporaryPasswordAndSendEmail(EmailAddress, Resources.ResStrings.TEMPORARY_PASSWORD_MESSAGE, Resources.ResStrings.RESET_PASSWORD_MESSAGE, Resources.ResStrings.NEW_PASSWORD_MESSAGE, Resources.ResStrings.TEMPORARY_PASSWORD_SUBJECT))
                {
                    // Success stores the failure flag as false.
                    sendActivationStatus[0] = false.ToString();
                    // The success message from resources.
                    sendActivationStatus[1] = Resources.ResStrings.RESTORE_PASSWORD_SUCCESS_MSG;
                }
                else
                {
                    // A failed send stores the failure flag as true.
                    sendActivationStatus[0] = true.ToString();
                    // The failure message from resources.
                    sendActivationStatus[1] = Resources.ResStrings.RESTORE_PASSWORD_FAILURE_MSG;
                }
            }
            catch (Exception e)
            {
                // The exception message goes to MsgBox, then the response reports failure like a
                // failed send.
                Globals.Environment.MsgBox(e.Message);
                // The failure flag is true when an exception occurred.
                sendActivationStatus[0] = true.ToString();
                // The same failure message as a failed send.
                sendActivationStatus[1] = Resources.ResStrings.RESTORE_PASSWORD_FAILURE_MSG;
            }

            // AllowGet is needed because this JSON is returned to GET requests.
            return Json(sendActivationStatus, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Validates a Meter entry on an Equipment
        /// </summary>
        /// <param name="meter"></param>
        public ActionResult ValidateMeter(MeterReading meter)
        {
            // Validation runs inside legacy state, which is cleared in the finally block.
            try
            {
                // Legacy state must exist before Validate runs.
                InitLegacyEInfoState();

                // Validate works on the bound reading, and the same object is sent back as JSON
                // below.
                meter.Validate();                
            }
            catch (System.ApplicationException ex)
            {
                // An ApplicationException redirects to Equipment without any route values.
                return RedirectToAction("Equipment", "Mobile");
            }
            finally
            {
                // Legacy state is cleared whether or not validation succeeded.
                ClearLegacyEInfoState();
            }

            // Returns the reading as it is after Validate.
            return Json(meter, JsonRequestBehavior.AllowGet);

        }

        /// <summary>
        /// Fills a grid with the list of Items that can be ordered.
        /// </summary>
        /// <returns></returns>
        public ActionResult SalesOrderItems(int equipmentID = 0)
        {
            // Created outside the try block so its Items can be returned after the finally block.
            DaltaVik.CustomerUI.Models.ItemList itemList = new DaltaVik.CustomerUI.Models.ItemList();

            try
            {
                // Legacy state must exist before the rights check.
                InitLegacyEInfoState();
                //---Check permissions
                int reserved1, reserved2, reserved3;
                // Unlike the GET actions, the SALES right is checked for every caller, signed in
                // or not.
                if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.SALES, out reserved1, out reserved2, out reserved3))
                {
                    // Missing rights produce a JSON null instead of an error page.
                    return Json(null, JsonRequestBehavior.AllowGet);
                }

                // Items are loaded only for a positive equipment ID; otherwise the list is left as
                // created.
                if (equipmentID > 0)
                {
                    // Loads the items orderable for this equipment, with 0 as the third argument.
                    itemList.Load(DaltaVik.CustomerUI.Models.ItemListSelectionModes.ByEquipment, equipmentID, 0);
                }
            }
            catch (System.ApplicationException ex)
            {
                // Failures redirect to the Gateway index, not to a mobile page.
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                // Legacy state is cleared on every exit.
                ClearLegacyEInfoState();
            }

            // Returns the item list as JSON.
            return Json(itemList.Items, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Saves a Sales Order
        /// </summary>
        /// <returns></returns>
        public string SalesOrderSave(DaltaVik.CustomerUI.Models.SalesOrder order)
        {
            // The method returns plain strings: "false" on an ApplicationException,
            // "review_required" or "true" after a save.
            try
            {
                // Legacy state is set up before the save and cleared in the finally block.
                InitLegacyEInfoState();
                // The order is saved before the warning check below, so "review_required" reports
                // on an order that is already stored.
                order.Save();
            }
            catch (System.ApplicationException ex)
            {
                // Only an ApplicationException from the save returns "false".
                return "false";
            }
            finally
            {
                // Legacy state is cleared before the warning check below runs.
                ClearLegacyEInfoState();
            }

            // Checks each item in order and stops at the first one with a warning.
            foreach (var item in order.Items)
            {
                // The customer is CustomerID when it has a value, otherwise ShipToID. For example,
                // CustomerID null and ShipToID 7 gives 7 for both of the first two arguments.
                LastSalesServiceInvoiceInformation last = new LastSalesServiceInvoiceInformation(order.CustomerID ?? order.ShipToID,
                                                                                                 order.ShipToID,
                                                                                                 DateTime.Now,
                                                                                                 item.ItemID,
                                                                                                 item.EquipmentID);
                // Warnings count only when the option is exactly "1"; the first item with a
                // non-blank warning message returns "review_required".
                if (Globals.Configuration.GetOption("SaleOrdersAllowWarnings") == "1" &&
                    !string.IsNullOrWhiteSpace(last.WarningMessage))
                {
                    // Returned as soon as one item has a warning; the remaining items are not
                    // checked.
                    return "review_required";
                }
            }

            // No item had a warning that counted.
            return "true";
        }


        /// <summary>
        /// Renders the User Profile page.
        /// </summary>
        /// <param name="key">Mobile access token.</param>
        /// <param name="id">Contact ID of the user.</param>
        /// <param name="returnUrl">Page to return to after the profile has been saved.</param>
        /// <returns></returns>       
        public ActionResult UserProfile(string key, int? id, string returnUrl)
        {
            // Stays 0 unless the key carries a customer ID.
            int customerID = 0;
            var gatewayController = new GatewayController();
            // Applies the browser's preferred languages before the title is set.
            gatewayController.SetUILanguage(Request.UserLanguages);

            // The page title comes from localized resources.
            ViewBag.PageTitle = ResStrings.USER_PROFILE;

            // Key validation comes first, before any connection.
            if (!CheckEncryption(key, out customerID))
            {
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnauthorizedAccess, severityCode = SeverityCodes.Critical });
            }

            // The connection is opened before the sign-in check.
            InitConnection();

            // The login redirect uses the relative path and query, which IsApplicationUrl accepts
            // as a local URL after login.
            if (!User.Identity.IsAuthenticated)
            {
                return RedirectToAction("Login", "Mobile", new { returnURL = Request.Url.PathAndQuery, key = key });
            }

            // Created outside the try block so it can be returned after the finally block.
            DaltaVik.CustomerUI.Models.User u = new DaltaVik.CustomerUI.Models.User();

            try
            {
                // Legacy state must exist before the user is loaded.
                InitLegacyEInfoState();

                // id is required: a missing id makes id.Value throw InvalidOperationException,
                // which the ApplicationException catch below does not handle.
                u.Load(id.Value);

            }
            catch (System.ApplicationException ex)
            {
                // The error is suppressed, then shown as a warning-level unknown error.
                Globals.Environment.SuppressError(ex);
                // The unknown-error code goes to the mobile error page at warning severity.
                return RedirectToAction("Error", "Mobile", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                // Legacy state is cleared on every exit.
                ClearLegacyEInfoState();
            }

            // Set session variables for redirect to back to first page
            if (returnUrl != "")
                TempData["ReturnUrl"] = returnUrl;


            // The key goes to the view so its links stay usable.
            ViewBag.Key = key;
            // Renders the profile view for the loaded user.
            return View(u);


        }

        /// <summary>
        /// Processes a change in user profile settings and updates the database.
        /// </summary>
        /// <returns>Returns a JSON encoded DG Ajax Response.</returns>
        public ActionResult UserProfileSave(DaltaVik.CustomerUI.Models.User user)
        {
            // The response starts as a success with an empty message; only the rights check or a
            // failed password change sets it to failure.
            DGAjaxResponse response = new DGAjaxResponse();
            try
            {
                // Default success, replaced only on failure below.
                response.IsSuccess = true;
                // Empty until a failure message is set.
                response.ResponseMessage = string.Empty;

                // Legacy state must exist before the session contact is read.
                InitLegacyEInfoState();

                // Only a signed-in user's own profile, or one of a contact the user manages.
                if (!User.Identity.IsAuthenticated || (user.UserID != Globals.Environment.Session.ContactID && !einfo.Contact.CanManageContact(user.UserID)))
                {
                    // Callers without the right get a failure response, not an error page.
                    response.IsSuccess = false;
                    // The message is a fixed English string, not a localized resource.
                    response.ResponseMessage = "Insufficient rights. You do not have sufficient rights to perform this action.";
                    // Returns at once; the contact data is not read.
                    return Json(response);
                }

                // The contact's current data is read before the posted values are applied.
                einfo.Contact.Data contactData = einfo.Contact.GetContactData(user.UserID);

                //We're going to be lazy and pass back the whole Data so that we don't have another array on the
                //einfo.Contact side to match the browser side
                contactData.ContactID = user.UserID;
                // Active is taken from the posted user.
                contactData.Active = user.Active;

                // Filled by ChangePassword when a change fails.
                string errorMessage;

                // The password is changed only when the form asks for it. The fourth argument is
                // true when the profile belongs to a contact other than the signed-in one. A
                // failure code is turned into a localized message by PasswordError.
                if (user.ChangePassword && !einfo.Contact.ChangePassword(contactData.ContactID, user.CurrentPassword, user.NewPassword, contactData.ContactID != Globals.Environment.Session.ContactID, out errorMessage))
                {
                    // A failed password change marks the response as a failure.
                    response.IsSuccess = false;
                    // The failure code becomes a localized message.
                    response.ResponseMessage = PasswordError(errorMessage);
                }
               
            }
            catch (DG.Exceptions.InformationalException ex)
            {
                // Known informational codes map to localized strings; any other message is shown
                // unchanged.
                string message = string.Empty;
                // Each case matches an exact message code.
                switch (ex.Message)
                {
                    // Email address is empty.
                    case "EMAIL_ADDRESS_CANNOT_BE_EMPTY":
                        message = ResStrings.EMAIL_ADDRESS_CANNOT_BE_EMPTY;
                        break;
                    // Email address is already in use.
                    case "EMAIL_ADDRESS_IS_ALREADY_BEING_USED":
                        message = ResStrings.EMAIL_ADDRESS_IS_ALREADY_BEING_USED;
                        break;
                    // User is not linked, so the save is not valid.
                    case "USER_NOT_LINKED_SAVE_NOT_VALID":
                        message = ResStrings.USER_NOT_LINKED_SAVE_NOT_VALID;
                        break;
                    // Unknown codes are passed through as they are.
                    default:
                        message = ex.Message;
                        break;
                }

                // This JSON has a different shape (errorMessage and errorNumber 0) from the
                // DGAjaxResponse returned elsewhere in this action.
                return Json(new { errorMessage = message, errorNumber = 0 });

            }
            catch (System.ApplicationException ex)
            {
                // Other application errors are suppressed and redirected to the Gateway error
                // page, not the mobile one.
                Globals.Environment.SuppressError(ex);
                // The Gateway error page gets the unknown-error code at warning severity.
                return RedirectToAction("Error", "Gateway", new { errorCode = ErrorCodes.UnknownException, severityCode = SeverityCodes.Warning });
            }
            finally
            {
                // Legacy state is cleared on every exit.
                ClearLegacyEInfoState();
            }

            // Returns success, or the failure set by the password change.
            return Json(response);
        }
        /// <summary>
        /// Used by Login to decide whether a return URL may be followed after sign-in.
        /// </summary>
        private bool IsApplicationUrl(string url)
        {
            // Local URLs (relative paths on this application) are accepted at once.
            if (Url.IsLocalUrl(url))
            {
                return true;
            }

            // Filled only when the URL parses as absolute.
            Uri target;
            // Otherwise only an absolute http or https URL whose host matches the request host,
            // ignoring case, is accepted; the port is not compared.
            return Uri.TryCreate(url, UriKind.Absolute, out target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps password-change error codes from ChangePassword to localized messages.
        /// </summary>
        private string PasswordError(string errorMsg)
        {
            // Each case matches an exact code.
            switch (errorMsg)
            {
                // The current password did not validate.
                case "CURRENT_PASSWORD_DOES_NOT_VALIDATE":
                    return ResErrors.CURRENT_PASSWORD_DOES_NOT_VALIDATE;
                // A prior password was reused.
                case "PRIOR_PASSWORD_REUSE_ERROR":
                    return ResErrors.PRIOR_PASSWORD_REUSE_ERROR;
                // Any unknown code gets the generic password-change message.
                default:
                    return ResErrors.THERE_WAS_A_PROBLEM_CHANGING_YOUR_PASSWORD;
            }
        }

        /// <summary>
        /// Decrypts the mobile access key and checks it against the configured token
        /// </summary>
        /// <param name="key">Encrypted "token:customerID" value</param>
        /// <param name="customerID">Customer ID carried by the key</param>
        /// <returns>True if the key holds the configured mobile access token</returns>
        private bool CheckEncryption(string key, out int customerID)
        {
            // Set first so every early false return leaves the customer at 0.
            customerID = 0;
            try
            {
                // Helper that holds the Decrypt method.
                var utils = new DGUtils();
                // After URL decoding, spaces are turned back into '+', restoring any '+' that an
                // extra round of URL decoding turned into a space.
                string decodedKey = HttpUtility.UrlDecode(key);
                // Without this step, a key holding a '+' would not decrypt after being decoded one
                // time too many.
                decodedKey = decodedKey.Replace(" ", "+");

                // The plaintext must split on ':' into exactly two parts. QRScan's "token:0" gives
                // ["token", "0"]; a token that itself contains ':' gives three parts and fails.
                string[] keyParts = utils.Decrypt(decodedKey, "QRCodeAccess").Split(':');
                // Any count other than two parts is rejected.
                if (keyParts.Length != 2)
                {
                    // customerID is still 0 here.
                    return false;
                }

                // The first part is the access token compared below.
                string accessToken = keyParts[0];
                // A non-numeric customer part throws here and ends in the catch, with customerID
                // still 0. A parsed value stays in customerID even when the token comparison below
                // fails.
                customerID = Convert.ToInt32(keyParts[1]);

                // The comparison is ordinal and case-sensitive; a missing setting makes this line
                // throw, which ends in the catch as false.
                return ConfigurationManager.AppSettings["MobileAccessToken"].Equals(accessToken);
            }
            catch (Exception ex)
            {
                // Any failure (decrypt, parse or configuration) means the key is rejected.
                return false;
            }
        }
	}
}
