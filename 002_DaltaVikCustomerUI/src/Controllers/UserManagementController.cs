/*
 * Serves the user-management pages: listing users, showing and saving one user's profile, checking
 * the signed-in user's current password, and upgrading a legacy login to a contact account. Every
 * action calls InitLegacyEInfoState at the start of its try block and ClearLegacyEInfoState in its
 * finally block, so the clear runs even when the action returns early from inside the try. Rights
 * come from DGUtils.SimpleAccessCheck and Contact.CanManageContact. Profile saves go through
 * Contact.DataSave and Contact.ChangePassword, and their message-code errors are turned into
 * resource strings. The upgrade pair, UpgradeTo80 then UserProfileUpgrade, reads the legacy
 * CustomerID and password values that DBSession already holds.
 */
using DG.DB;
using DaltaVik.CustomerUI.Domain;
using DaltaVik.CustomerUI.HtmlHelpers;
using DaltaVik.CustomerUI.Models;
using DaltaVik.CustomerUI.Resources;
using DG.EA.BL;
using DG.Exceptions;
using Environment = Globals.Environment;
using static Globals.Environment.Constants;
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using einfo;
using DG.DB.Utils;

namespace DaltaVik.CustomerUI.Controllers
{
    /// <summary>
    /// ApplicationException failures in these actions are passed to Environment.SuppressError and
    /// then redirected to the Gateway Error action with UnknownException and Warning.
    /// </summary>
    public class UserManagementController : DGBaseController
    {
        //
        // GET: /UserManagement/Users
        public ActionResult Users(Boolean IncludeInactive = false, Boolean ObjectOnly = false,
            Boolean ShowMsg =false)
        {
            // Created before the try so it can still be returned after the finally block clears
            // the legacy state.
            UserList viewModel = new UserList();

            try
            {
                // Must come before the rights check, which reads the same legacy state.
                InitLegacyEInfoState();

                // Check if manage users feature exists and admin = true.
                if (DGUtils.SimpleAccessCheck(enmRightsFeatures.USERMANAGER) == false)
                {
                    // insufficient rights
                    return RedirectToAction("Index", "Gateway");
                }
                // ShowMsg only adds the success banner; the list still loads as usual.
                if (ShowMsg)
                {
                    ViewBag.ShowMsg = true;
                    ViewBag.Message = DaltaVik.CustomerUI.Resources.ResStrings.THANK_YOU_USER_MANAGEMENT_SUCCESS_MESSAGE;
                }
                // IncludeInactive is passed straight through, so by default only the rows that
                // UserList keeps for false are shown.
                viewModel.Load(IncludeInactive);
            }
            catch (ApplicationException appEx)
            {
                Environment.SuppressError(appEx);
                return RedirectToAction("Error", "Gateway", new {
                    errorCode = Models.ErrorCodes.UnknownException,
                    severityCode = Models.SeverityCodes.Warning
                });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // The same loaded list is sent either as raw JSON for script callers or as the
            // rendered view.
            if (ObjectOnly)
                return Json(viewModel.Users);
            else
                return View(viewModel.Users);
        }

        //
        // GET: /UserManagement/UserProfile
        public ActionResult UserProfile(int? id, Boolean isMultipleCustomers = false, string password = null, string InboxComp="")
        {
            User viewModel = new User();
            // A password in the query string takes precedence; if there is none, the value left in
            // TempData is used, and TempData is consumed by this read.
            password = password ?? (string)TempData["password"];

            try
            {
                InitLegacyEInfoState();

                // A non-null id means editing an existing profile. Users may always open their own
                // profile; for anyone else, Contact.CanManageContact must allow it.
                if (id != null)
                {
                    // User profile for editing
                    if (Environment.Session.ContactID != (int)id)
                    {
                        // check to see if user has rights to manage contact
                        if (einfo.Contact.CanManageContact((int)id) == false)
                        {
                            // insufficient rights to manage
                            // If it is multiple customers then user wants to edit profile from multiple customers
                            // after password change they want to redirect to usermanagement page 
                            //otherwise it is error page
                            if (!isMultipleCustomers)
                            {
                                // A caller without rights is sent to the error page, unless it
                                // came from the multiple-customers flow, in which case it goes
                                // back to the user list.
                                return RedirectToAction("Error", "Gateway", new
                                {
                                    errorCode = Models.ErrorCodes.InsufficientRights,
                                    severityCode = Models.SeverityCodes.Critical
                                });
                            }
                            else
                            {
                                return RedirectToAction("Users", "UserManagement");
                            }
                        }
                    }

                    ViewBag.PageTitle = DaltaVik.CustomerUI.Resources.ResStrings.USER_PROFILE;
                    viewModel.Load((int)id);
                    // When a password was passed in, it prefills CurrentPassword and the view is
                    // told whether this is the multiple-customers flow; otherwise the field starts
                    // empty.
                    if (password != null)
                    {
                        ViewBag.MultipleCustomers = isMultipleCustomers;
                        viewModel.CurrentPassword = password;
                    }
                    else
                    {
                        viewModel.CurrentPassword = "";
                    }
                   
                }
                else
                {
                    // Blank User profile for adding
                    ViewBag.PageTitle = DaltaVik.CustomerUI.Resources.ResStrings.NEW_USER_PROFILE;
                    // A null id builds a blank profile for adding a user; the linked-customer
                    // choices still load, with false passed in.
                    viewModel.LoadContactLinkedCustomers(false);

                    // This runs only when a contact is signed in (ContactID above 0), and it
                    // copies that contact's address and first phone as defaults for the new user.
                    if (0 < Environment.Session.ContactID)
                    {
                        // That way when the new user screen loads we can preset the address fields
                        // Good for company owners adding contacts with the same address
                        CoCMContact contact = new CoCMContact();
                        contact.Load(Environment.Session.ContactID);

                        viewModel.Address = contact.Address;
                        viewModel.City = contact.City;
                        viewModel.State = contact.State;
                        viewModel.Zip = contact.Zip;
                        viewModel.Phone = contact.Phone1;
                    }
                }
                    // This is set on both the edit and add paths, and it defaults to an empty
                    // string.
                    viewModel.InboxCustomerNumber = InboxComp;
                 
            }
            catch (ApplicationException appEx)
            {
                Environment.SuppressError(appEx);
                return RedirectToAction("Error", "Gateway", new {
                    errorCode = Models.ErrorCodes.UnknownException,
                    severityCode = Models.SeverityCodes.Warning
                });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return View(viewModel);
        }

        public ActionResult UserProfileSave(User user)
        {
            // The response starts out as a success and is only switched to failure by the checks
            // below, so a save that reaches the end without a password error reports success.
            DGAjaxResponse ajaxResponse = new DGAjaxResponse();
            ajaxResponse.IsSuccess = true;
            ajaxResponse.ResponseMessage = String.Empty;

            try
            {
                InitLegacyEInfoState();

                // Check if manage users feature exists and admin = true.
                if (DGUtils.SimpleAccessCheck(enmRightsFeatures.USERMANAGER) == false)
                {
                    // Without the user-manager right, a caller may save only their own profile.
                    // For example, with ContactID 7, a post with UserID 7 goes on and a post with
                    // UserID 9 is refused.
                    if(user.UserID != Environment.Session.ContactID)
                    {
                        ajaxResponse.IsSuccess = false;
                        ajaxResponse.ResponseMessage = "Insufficient rights. You do not have sufficient rights to perform this action.";
                        return Json(ajaxResponse);
                    }
                }

                string errorMsg;
                // Validation happens before anything is saved, so one bad field rejects the whole
                // request and its message lists every bad field.
                if (!isValidXSSInput(user, out errorMsg))
                {
                    ajaxResponse.IsSuccess = false;
                    ajaxResponse.ResponseMessage = errorMsg;
                    return Json(ajaxResponse);
                }

                // Insure that this user is accessable to this user to update.
                // just reload the list to get fresh DGList and check through each item.
                UserList refreshedUserList = new UserList();
                // Passing true includes inactive users, so an inactive user can still be saved
                // (for example, to reactivate them).
                refreshedUserList.Load(true);

                // UserID 0 means a new user and skips this check. An existing ID must be in the
                // caller's user list or be the caller's own ID.
                if (user.UserID > 0 && !refreshedUserList.Users.Any(x => x.UserID == user.UserID))
                {
                    if (Environment.Session.ContactID != user.UserID)
                    {
                        ajaxResponse.IsSuccess = false;
                        ajaxResponse.ResponseMessage = "Invalid request.";
                        return Json(ajaxResponse);
                    }
                }

                // For UserID 0, the data comes back without the ID set, so the next line copies
                // the posted ID in.
                Contact.Data data = Contact.GetContactData(user.UserID);

                // If authenticated user is adding a user, then user.UserID will be 0.
                // So Contact.GetContactData will not set Contact.Data.ContactID, So passing along from the view the user.
                data.ContactID = user.UserID;
                data.FirstName = user.FirstName;
                data.LastName = user.LastName;
                data.Email = user.Email;
                data.Phone1 = DGUtils.FormatPhone(user.Phone, false);
                data.Address = user.Address;
                data.City = user.City;
                data.State = user.State;
                data.Zip = DGUtils.FormatZip(user.Zip, false);
                data.Active = user.Active;

                // When users save their own profile, the posted LinkedCustomers value is thrown
                // away and rebuilt from the database. This keeps their links unchanged.
                if (Environment.Session.ContactID == user.UserID)
                {
                    // If User is updating own profile - load all linked customers
                    // User cannot add or delete links.
                    Results resultsLinkedCompany = Contact.GetManagedContactLinkedCustomers(Environment.Session.ContactID, user.UserID, Contact.enmCustomerContactQueryType.TheManaged);
                    user.LinkedCustomers = "";
                    // Only rows whose Linked flag is true are added, joined with commas. For
                    // example, linked customers 12 and 40 give "12,40".
                    while (resultsLinkedCompany.HasMoreRecords())
                    {
                        if (resultsLinkedCompany.FieldValueBool("Linked"))
                        {
                            if (!String.IsNullOrEmpty(user.LinkedCustomers))
                            {
                                user.LinkedCustomers += ",";
                            }
                            user.LinkedCustomers += resultsLinkedCompany.FieldValueInt("CustomerID");
                        }

                        resultsLinkedCompany.MoveNext();
                    }
                    // The result set is closed once the loop has read every row.
                    Connection.CloseResults(resultsLinkedCompany);
                }

                // Trim "," on end if it exists
                if (!String.IsNullOrEmpty(user.LinkedCustomers) && user.LinkedCustomers.EndsWith(","))
                {
                    // A list posted as "12,40," becomes "12,40" before it is saved.
                    user.LinkedCustomers = user.LinkedCustomers.Substring(0, user.LinkedCustomers.Length - 1);
                }

                // Trim "," from the end
                if (!String.IsNullOrEmpty(user.CustomerFeatures) &&  user.CustomerFeatures.EndsWith(","))
                {
                    user.CustomerFeatures = user.CustomerFeatures.Substring(0, user.CustomerFeatures.Length - 1);
                }

                // The contact and its customer links are written before the feature rights and the
                // password change, so those later steps work on a saved ContactID.
                Contact.DataSave(data, user.LinkedCustomers);

                // Feature rights are applied only when saving someone else's profile, so users
                // never change their own rights here.
                if (Environment.Session.ContactID != data.ContactID && !String.IsNullOrEmpty(user.CustomerFeatures))
                {
                    // Set feature rights
                    string[] custFeatureRightsArray;
                    string[] splitParams = new string[1];
                    splitParams[0] = ",";
                    // The list is split on commas with StringSplitOptions.None, so empty entries
                    // are kept.
                    custFeatureRightsArray = user.CustomerFeatures.Split(splitParams, StringSplitOptions.None);
                    foreach (string str in custFeatureRightsArray)
                    {
                        // Each row = EI Feature : is Checked? : CustomerID
                        string[] EIFeature = str.Split(new char[] { ':' });
                        // Each entry has the form feature:flag:customerID, and only the flag "1"
                        // grants the right. For example, "A:1:12" grants feature A for customer
                        // 12, and "A:0:12" removes it.
                        Contact.UpdateContactRight(data.ContactID, Int32.Parse(EIFeature[2]), EIFeature[0], (EIFeature[1] == "1" ? true : false));
                    }
                }

                // By this point the profile and rights are already saved, so a failed password
                // change reports IsSuccess false without undoing them.
                if (user.ChangePassword)
                {
                    if (PasswordStrengthHelper.IsPasswordAbideStrengthRule(user.NewPassword))
                    {
                        //strong password 
                        string passwordErrorMsg;
                        // The fourth argument is true exactly when the saved contact is not the
                        // signed-in user.
                        if (!Contact.ChangePassword(data.ContactID, user.CurrentPassword, user.NewPassword,
                                    (data.ContactID != Environment.Session.ContactID ? true : false), out passwordErrorMsg))
                        {
                            // update not done
                            ajaxResponse.IsSuccess = false;
                            ajaxResponse.ResponseMessage = PasswordError(passwordErrorMsg);
                        }
                    }
                    else
                    {
                        //not a strong password alert to re enter strong password
                        ajaxResponse.IsSuccess = false;
                        ajaxResponse.ResponseMessage = ResErrors.PASSWORD_STRENGTH_ERROR;
                    }
                }
            }
            catch (InformationalException iEx)
            {
                // Known message codes become localized strings, and any other message is passed
                // through unchanged.
                string tempMessage = string.Empty;
                switch (iEx.Message)
                {
                    case "EMAIL_ADDRESS_CANNOT_BE_EMPTY":
                        tempMessage = ResStrings.EMAIL_ADDRESS_CANNOT_BE_EMPTY;
                        break;
                    case "EMAIL_ADDRESS_IS_ALREADY_BEING_USED":
                        tempMessage = ResStrings.EMAIL_ADDRESS_IS_ALREADY_BEING_USED;
                        break;
                    case "USER_NOT_LINKED_SAVE_NOT_VALID":
                        tempMessage = ResStrings.USER_NOT_LINKED_SAVE_NOT_VALID;
                        break;
                    default:
                        tempMessage = iEx.Message;
                        break;
                }

                // This error JSON has a different shape from DGAjaxResponse: it uses message and
                // errorCode fields.
                return Json(new { 
                    message = tempMessage, 
                    errorCode = Models.ErrorCodes.Unknown 
                });
            }
            catch (ApplicationException appEx)
            {
                Environment.SuppressError(appEx);
                return RedirectToAction("Error", "Gateway", new {
                    errorCode = Models.ErrorCodes.UnknownException,
                    severityCode = Models.SeverityCodes.Warning
                });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            return Json(ajaxResponse);
        }

        /// <summary>
        /// Runs each text field through AntiXSSHelper.XSSInputValidation and returns false if any
        /// one fails. Email is not one of the fields checked.
        /// </summary>
        public bool isValidXSSInput(User user, out string errorMsg)
        {
            // The prefix is always assigned, even when the method returns true, so callers should
            // read it only when the result is false.
            errorMsg = "Please enter valid ";
            ArrayList arrErrors = new ArrayList();

            bool IsSafeInputXSS = true;

            if (!AntiXSSHelper.XSSInputValidation(user.FirstName))
            {
                arrErrors.Add("first name");
                IsSafeInputXSS = false;
            }

            if (!AntiXSSHelper.XSSInputValidation(user.LastName))
            {
                arrErrors.Add("last name");
                IsSafeInputXSS = false;
            }

            if (!AntiXSSHelper.XSSInputValidation(user.Phone))
            {
                arrErrors.Add(" phone");
                IsSafeInputXSS = false;
            }

            if (!AntiXSSHelper.XSSInputValidation(user.Address))
            {
                arrErrors.Add("address");
                IsSafeInputXSS = false;
            }

            if (!AntiXSSHelper.XSSInputValidation(user.City))
            {
                arrErrors.Add("city");
                IsSafeInputXSS = false;
            }
            if (!AntiXSSHelper.XSSInputValidation(user.State))
            {
                arrErrors.Add("state");
                IsSafeInputXSS = false;
            }

            if (!AntiXSSHelper.XSSInputValidation(user.Zip))
            {
                arrErrors.Add("zip");
                IsSafeInputXSS = false;
            }

            // Failing fields are joined as "name, " and the last comma is removed. For example,
            // failures in first name and city give "Please enter valid first name, city ", which
            // keeps a trailing space.
            if (arrErrors.Count > 0)
            {
                for (int i = 0; i <= (arrErrors.Count - 1); i++)
                {
                    errorMsg = errorMsg + arrErrors[i] + ", ";
                }
                errorMsg = errorMsg.Remove(errorMsg.LastIndexOf(","), 1);
            }

            return IsSafeInputXSS;
        }

        /// <summary>
        /// Turns Contact.ChangePassword error codes into resource messages. Any code not listed,
        /// including an empty one, gets the generic password-change error.
        /// </summary>
        private string PasswordError(string errorMsg)
        {
            string responseMsg = string.Empty;
            switch (errorMsg)
            {
                case "CURRENT_PASSWORD_DOES_NOT_VALIDATE":
                    responseMsg = ResErrors.CURRENT_PASSWORD_DOES_NOT_VALIDATE;
                    break;
                case "PRIOR_PASSWORD_REUSE_ERROR":
                    responseMsg = ResErrors.PRIOR_PASSWORD_REUSE_ERROR;
                    break;
                default:
                    responseMsg = ResErrors.THERE_WAS_A_PROBLEM_CHANGING_YOUR_PASSWORD;
                    break;
            }
            return responseMsg;
        }

        // Notes: InReset anonymous circuit
        // Entrance into this method is only through thoughtful targetting in code at this location.
        // Connection to EI is done but user is not logged in.

        [AllowAnonymous]
        public ActionResult UpgradeTo80()
        {
            // The model is filled only when a legacy record is found; otherwise the action
            // redirects and the model is never used.
            User viewModel = new User();

            try
            {
                InitLegacyEInfoState();

                // get CustomerID and LEGACYPWDENC from session
                int customerID = Convert.ToInt32(DBSession.Get("CustomerID"));
                // Both values must already be in DBSession from the legacy sign-in. A missing
                // CustomerID becomes 0 through Convert.ToInt32.
                string oldEnc = DBSession.Get("LEGACYPWDENC");

                // Attempt to find legacy user in EI_80
                Results resultsUpgrade = Contact.UpgradeLegacyLogin(customerID, oldEnc);
                // Only the current row is read; if several records match, the first one fills the
                // form.
                if (resultsUpgrade.RecordCount() > 0)
                {
                    //Fill viewModel
                    viewModel.Email = resultsUpgrade.FieldValueString("Email");
                    viewModel.FirstName = resultsUpgrade.FieldValueString("FirstName");
                    viewModel.LastName = resultsUpgrade.FieldValueString("LastName");
                    viewModel.Address = resultsUpgrade.FieldValueString("Address");
                    viewModel.City = resultsUpgrade.FieldValueString("City");
                    viewModel.State = resultsUpgrade.FieldValueString("State");
                    viewModel.Zip = resultsUpgrade.FieldValueString("Zip");
                    viewModel.Phone = resultsUpgrade.FieldValueString("Phone1");

                    // update Session["Features"]
                    DBSession.Set("Features", resultsUpgrade.FieldValueInt("Features").ToString());
                }
                else
                {
                    // go back to login screen
                    // A valid legacy user was not found
                    Connection.CloseResults(resultsUpgrade);
                    return RedirectToAction("Index", "Gateway");
                }

                // The result set is closed on both paths: just before the redirect when nothing is
                // found, and here after the form is filled.
                Connection.CloseResults(resultsUpgrade);
            }
            catch (ApplicationException appEx)
            {
                Environment.SuppressError(appEx);
                return RedirectToAction("Error", "Gateway", new {
                    errorCode = Models.ErrorCodes.UnknownException,
                    severityCode = Models.SeverityCodes.Warning
                });
            }
            finally
            {
                ClearLegacyEInfoState();
            }
            ViewBag.PageTitle = DaltaVik.CustomerUI.Resources.ResStrings.UPGRADE_USER_PROFILE;
            return View(viewModel);
        }

        [AllowAnonymous]
        public ActionResult UserProfileUpgrade(string ID, string FirstName, string LastName, string Email, string Phone, string Address, string City, string State, string Zip, string Password, string PasswordConfirm)
        {
            Boolean boolresult = false;

            // upgradeUser is never read in this method; the save works entirely from the bound
            // parameters.
            User upgradeUser = new User();
            // Empty fields are bound as null: the legacy password is kept.
            Password = Password ?? "";
            // From here on, both password strings are non-null, so the Length checks below cannot
            // throw.
            PasswordConfirm = PasswordConfirm ?? "";

            // Server side check to make sure the two password values entered match
            if ((Password.Length > 0) || (PasswordConfirm.Length > 0))
            {
                if(!Password.Equals(PasswordConfirm))
                {
                    // the passwords do not match, so return about to the user for them to fix
                    return Json(new { message = DaltaVik.CustomerUI.Resources.ResErrors.PASSWORDS_MUST_MATCH, errorCode = Models.ErrorCodes.Unknown});
                }
            }

            // Matching passwords must have at least 5 characters. "abc"/"abc" is rejected here,
            // while ""/"" passes both checks and keeps the legacy password.
            if ((Password.Length < 5) && (PasswordConfirm.Length > 0))
            {
                // New password must be at least 5 characters long
                return Json(new { message = DaltaVik.CustomerUI.Resources.ResErrors.PASSWORDS_TOO_SHORT, errorCode = Models.ErrorCodes.Unknown});
            }

            try
            {
                InitLegacyEInfoState();

                // Check to see if email has not been used by anyone else.
                Int32 resultID = 0;
                // This fills resultID by reference, and that value becomes the ContactID to save.
                // An InformationalException thrown here is caught by the outer handler as an
                // email-in-use error.
                Contact.EmailUniqueCheck(Email, FirstName, LastName, ref resultID);

                Contact.Data data = new Contact.Data();
                data.ContactID = resultID;
                data.Email = Email;
                data.FirstName = FirstName;
                data.LastName = LastName;
                data.Phone1 = DGUtils.FormatPhone(Phone, false);
                data.Address = Address;
                data.City = City;
                data.State = State;
                data.Zip = DGUtils.FormatZip(Zip, false);
                data.Active = true;
                data.IsSignupContact = true;

                //get legacy CustomerID from session
                int oldCustomerID = 0;
                // If CustomerID is missing or not numeric, oldCustomerID stays 0.
                Int32.TryParse(DBSession.Get("CustomerID"), out oldCustomerID);

                Boolean inTrans=false;
                // Every return inside the inner try passes through its finally, which hands the
                // current inTrans to RollbackTrans. Changes made before CommitTrans are therefore
                // rolled back on failure.
                Connection.BeginTrans("LoginUpgrade", ref inTrans);

                try
                {
                    // Attempt to email exists and insert Contact in account
                    // NOTICE: Even if this fails it will create a new legacy WebARCustomersUsers if it does not exist.
                    Contact.DataSave(data, oldCustomerID.ToString()); // NOTICE: Exceptions

                    // Fail out if no new ContactID
                    if (data.ContactID != Basic.IDNull)
                    {
                        // Copy Feature rights from legacy by CustomerID in session
                        Contact.UpdateContactCustomerFeatures(data.ContactID, oldCustomerID, Environment.Session.FeatureMask);

                        // update this Contact's password and session state

                        string errorMsg="";

                        string oldOldEnc;
                        string clrPwd;

                        // A new password is used if one was entered; otherwise the legacy
                        // clear-text password from the session is carried over as the new
                        // contact's password.
                        if (Password.Length > 0)
                        {
                            clrPwd = Password;
                        }
                        else
                        {
                            clrPwd = DBSession.Get("LEGACYPWD");
                        }

                        // The legacy encrypted password is given to ChangePassword as the current
                        // password, and it also identifies the legacy row in the UPDATE below.
                        oldOldEnc = DBSession.Get("LEGACYPWDENC");

                        // The fourth argument is true, as it is when one user changes another
                        // user's password in UserProfileSave.
                        bool resultPassword = Contact.ChangePassword(data.ContactID, oldOldEnc, clrPwd, true, out errorMsg);
                        if (!resultPassword)
                        {
                            // update not done
                            return Json(new { message = PasswordError(errorMsg), errorCode = Models.ErrorCodes.Unknown });
                        }

                        // Insure that the legacy row is cleared from WebARCustomersUsers, before login
                        SQLString SQL = new SQLString();
                        // Zeroing Features on the matching legacy row happens in the same
                        // transaction as the new contact, so both take effect together or neither
                        // does.
                        SQL.Append(" UPDATE WebARCustomersUsers SET Features = 0 WHERE CustomerID = [@CustomerID] AND Password = [@WebPasswordEnc]");
                        SQL.addInt("@CustomerID", oldCustomerID);
                        SQL.addString("@WebPasswordEnc", oldOldEnc);
                        Connection.ExecuteSQLString(SQL);

                        // Create the real DB persistent login session
                        einfo.Contact.CreateLoginSession(data.ContactID, oldCustomerID);

                        // Commit DB changes
                        Connection.CommitTrans("LoginUpgrade", ref inTrans);

                        // Create persistent login cookies in the HTTP response to the UA
                        FormsAuthentication.SetAuthCookie(data.Email, true);
                        // The cookie and session values are written only after CommitTrans
                        // succeeds, so a failed save never signs the user in.
                        DBSession.Set("ContactLoginEmail", data.Email);
                        // And force full session reset at new legacy login next time
                        DBSession.Set("Active", "1");

                        // If data.ContactID is still Basic.IDNull, this line is skipped, nothing
                        // is committed, and the method ends with "Unknown Error".
                        boolresult = true;
                    }
                }
                catch (InformationalException infoEx)
                {
                    string tempMessage = string.Empty;
                    switch (infoEx.Message)
                    {
                        case "EMAIL_ADDRESS_CANNOT_BE_EMPTY":
                            tempMessage = ResStrings.EMAIL_ADDRESS_CANNOT_BE_EMPTY;
                            break;
                        case "EMAIL_ADDRESS_IS_ALREADY_BEING_USED":
                            tempMessage = ResStrings.EMAIL_ADDRESS_IS_ALREADY_BEING_USED;
                            break;
                        case "USER_NOT_LINKED_SAVE_NOT_VALID":
                            tempMessage = ResStrings.USER_NOT_LINKED_SAVE_NOT_VALID;
                            break;
                        default:
                            tempMessage = infoEx.Message;
                            break;
                    }

                    // Rollback must be done by leaving the methos with a return - don't fall through
                    return Json(new { 
                        message = tempMessage, 
                        errorCode = Models.ErrorCodes.Unknown 
                    });
                }
                catch (Exception ex)
                {
                    Environment.SuppressError(ex);
                    return RedirectToAction("Error", "Gateway", new {
                        errorCode = Models.ErrorCodes.UnknownException,
                        severityCode = Models.SeverityCodes.Warning
                    });
                }
                finally
                {
                    // CommitTrans takes inTrans by ref, so this rollback sees the value after
                    // commit; it also runs after every early return above.
                    Connection.RollbackTrans("LoginUpgrade", inTrans);
                }
            }
            catch (InformationalException exEmailNot)
            {
                // Email address is in use by another web account
                // So we are out of here !
                // Give user enough extra information pointing to what the real problem is
                return Json(new { message = string.Format(ResErrors.EMAIL_ADDRESS_IN_USE_WEB_ACCOUNT_NOT_VALID) + "\n\t"
                    + ResErrors.EMAIL_IN_USE_EXTRA_HINT, 
                    errorCode = Models.ErrorCodes.Unknown });
            }
            catch (ApplicationException appEx)
            {
                Environment.SuppressError(appEx);
                return RedirectToAction("Error", "Gateway", new {
                    errorCode = Models.ErrorCodes.UnknownException,
                    severityCode = Models.SeverityCodes.Warning
                });
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // On success the literal errorCode 1 is returned with the message "success".
            if (boolresult == true)
                return Json(new { message = "success", errorCode = 1 });
            return Json(new { message = "Unknown Error", errorCode = Models.ErrorCodes.Unknown });
        }

        public ActionResult ValidateCurrentPassword(string sWebLogin, string sCurrentPassword)
        {
            // Validate current password
            Boolean boolValid = false;
            try
            {
                // This compares without case against the ContactLoginEmail stored by the upgrade
                // flow. Because of the short-circuit, no credential check is made for any other
                // login, and the result is false.
                InitLegacyEInfoState();

                // The signed-in user's own password only.
                boolValid = string.Equals(sWebLogin, DBSession.Get("ContactLoginEmail"), StringComparison.OrdinalIgnoreCase)
                    && Contact.LoginResultIsValid(Contact.ValidateLoginCredential(sWebLogin, sCurrentPassword, false));
            }
            catch (ApplicationException)
            {
                // Any ApplicationException here redirects to the gateway index instead of
                // returning JSON.
                return RedirectToAction("Index", "Gateway");
            }
            finally
            {
                ClearLegacyEInfoState();
            }

            // AllowGet lets this answer GET requests as well.
            return Json(boolValid, JsonRequestBehavior.AllowGet);
        }
    }
}
