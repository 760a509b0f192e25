/*
 * Exercises the customer portal's sign-in, lockout, legacy upgrade, user management, locations,
 * sign-up and dashboard against customers and contacts seeded under a base ID per test. Seed and
 * AddContact write the rows and give each contact the password PWD. Contact.Login then builds the
 * session that Session and DBSession expose, which the models, controllers and stored procedures
 * called afterwards read. Where a location or feature set matters it is changed through
 * Customer.ChangeLocation or DBSession.Set before the call under test. Rows runs stored procedures
 * directly where a controller only passes their results on.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Routing;
using DaltaVik.CustomerUI.Controllers;
using DaltaVik.CustomerUI.Domain;
using DaltaVik.CustomerUI.HtmlHelpers;
using DaltaVik.CustomerUI.Models;
using DG.DB;
using DG.Exceptions;
using einfo;
using Xunit;
using LR = einfo.Contact.LoginResult;
using Rights = Globals.Environment.Constants.enmRightsFeatures;
using Session = Globals.Environment.Session;

namespace Enterprise.Tests
{
    /// <summary>
    /// Portal sign-in, users, locations, sign-up and dashboard (P1-P4, P18), behind the licence.
    /// Each test owns the IDs b .. b+99 (b from 52000 up): customer b+1, contact b+10.
    /// </summary>
    public class PortalTests
    {
        /// <summary>
        /// Meets the strength rule, so ChangePassword accepts it as a starting password.
        /// </summary>
        private const string PWD = "Str0ng!Passw0rd";

        /// <summary>
        /// Customer b+1 gets a features row of 511, and iRights becomes contact b+10's WebFeatures
        /// at that customer.
        /// </summary>
        private static void Seed(int b, int iRights)
        {
            new PortalRequest();
            TestDb.Exec($"INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, Address, City, State, Zip) VALUES ({b + 1}, 'P{b + 1}', 'Portal {b + 1}', '1 Main Street', 'Dayton', 'OH', '45402')");
            TestDb.Exec($"INSERT INTO WebARCustomerFeatures (CustomerID, Features) VALUES ({b + 1}, 511)");
            AddContact(b + 10, b + 1, iRights);
        }

        private static void AddContact(int iContactID, int iCustomerID, int iRights)
        {
            TestDb.Exec($"INSERT INTO CMContacts (ContactID, FirstName, LastName, Email, Active) VALUES ({iContactID}, 'F', 'L{iContactID}', 'c{iContactID}@portal.test', 1)");
            TestDb.Exec($"INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES ({iCustomerID}, {iContactID}, {iRights})");
            // An empty current password with true as the fourth argument sets the starting
            // password without checking an old one.
            Assert.True(Contact.ChangePassword(iContactID, "", PWD, true, out string sError));
        }

        private static Results Rows(string sql)
        {
            // Returns the recordset on its first row, which the FieldValue calls read before any
            // MoveNext.
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            return rs;
        }

        [Fact]
        public void SignInOpensTheSessionAtTheContactsLocation()
        {
            Seed(52000, 21);
            // The session takes the contact's ID, its linked customer and the 21 written as the
            // link's rights.
            Assert.Equal(LR.Active, Contact.Login("c52010@portal.test", PWD));
            Assert.Equal(new[] { 52010, 52001, 21 }, new[] { Session.ContactID, Session.CustomerID, Session.FeatureMask });
            Assert.False(Session.IsMasterMode);
            Assert.Equal("c52010@portal.test", DBSession.Get("ContactLoginEmail"));

            AddContact(52011, 52001, 0);
            // A contact with a password but no customer link signs in as NotActivated, one with
            // Active 0 as Terminated, and an unknown email gets the same answer as a wrong
            // password.
            TestDb.Exec("DELETE FROM ARCustomerContact WHERE ContactID = 52011");
            Assert.Equal(LR.NotActivated, Contact.Login("c52011@portal.test", PWD));
            TestDb.Exec("UPDATE CMContacts SET Active = 0 WHERE ContactID = 52010");
            Assert.Equal(LR.Terminated, Contact.Login("c52010@portal.test", PWD));
            Assert.Equal(LR.NotVerifiedPassword, Contact.Login("nobody@portal.test", PWD));
        }

        [Fact]
        public void TheLicenceIsRefusedSoNoRightPasses()
        {
            Seed(52100, 511);
            Contact.Login("c52110@portal.test", PWD);
            // With the licence refused, CheckLicense throws. Even a contact with rights 511 then
            // fails SimpleAccessCheck, and the DeskTechIsLicensed session flag reads false.
            Assert.Throws<LicenseException>(() => Globals.Environment.CheckLicense());
            Assert.False(DGUtils.SimpleAccessCheck(Rights.ACCOUNTS));
            Assert.False((bool)System.Web.HttpContext.Current.Session["DeskTechIsLicensed"]);
        }

        [Fact]
        public void RepeatedWrongPasswordsWarnThenLockAndMailATemporaryPassword()
        {
            Seed(52200, 1);
            string sEmail = "c52210@portal.test";
            // Three wrong passwords give NotVerifiedPassword, the fourth warns, the fifth locks,
            // and after that even the right password is refused as AccountLocked.
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(LR.NotVerifiedPassword, Contact.Login(sEmail, "wrong")));
            Assert.Equal(LR.AccountAboutToBeLocked, Contact.Login(sEmail, "wrong"));
            Assert.Equal(LR.AccountJustLocked, Contact.Login(sEmail, "wrong"));
            Assert.Equal(LR.AccountLocked, Contact.Login(sEmail, PWD));

            // Returns true once a temporary password has been mailed to the locked contact's
            // address.
            Assert.True(Contact.GenerateTemporaryPasswordForLockedAccountAndSendEmail(sEmail, "Locked.", "Temporary.", "Change it.", "Password:", "New password"));
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the build output until a directory holding .run is found; if none
            // exists, GetDirectoryName ends up returning null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(sDir, ".run")))
            {
                sDir = Path.GetDirectoryName(sDir.TrimEnd('/'));
            }
            // Takes the newest mail file that mentions this contact, so mails left from earlier
            // runs are passed over.
            string sMail = new DirectoryInfo(Path.Combine(sDir, ".run", "mail", "box", "new")).GetFiles().OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => File.ReadAllText(f.FullName)).First(s => s.Contains(sEmail));
            // The word after "Password: " signs in, but as PasswordExpired, so it has to be
            // changed before use.
            Assert.Equal(LR.PasswordExpired, Contact.Login(sEmail, Regex.Match(sMail, @"Password: (\S+)").Groups[1].Value));
            // An unknown email sends nothing and returns false.
            Assert.False(Contact.GenerateTemporaryPasswordAndSendEmail("nobody@portal.test", "Temporary.", "Change it.", "Password:", "New password"));
        }

        [Fact]
        public void ALegacyLoginIsFoundAndUpgradedToAContactLogin()
        {
            Seed(52300, 0);
            string sEnc = "Old1";
            // No legacy row exists yet, so this fails; sEnc, passed by ref, is then written as the
            // Password of the legacy row inserted next.
            Assert.False(Contact.ValidateLoginCredentialLegacy("P52301", ref sEnc, out int iNone));
            TestDb.Exec($"INSERT INTO WebARCustomersUsers (CustomerID, Password, Features, Email, FirstName, LastName) VALUES (52301, '{sEnc}', 5, 'old52301@portal.test', 'Old', 'User')");
            // Login with the customer number and the old password answers NotVerifiedPassword
            // instead of signing in.
            Assert.Equal(LR.NotVerifiedPassword, Contact.Login("P52301", "Old1"));
            string sPassword = "Old1";
            // Now the legacy check passes, giving customer 52301 and leaving in sPassword the
            // value stored below as LEGACYPWDENC.
            Assert.True(Contact.ValidateLoginCredentialLegacy("P52301", ref sPassword, out int iCustomerID));

            // As Login hands the legacy login on to UpgradeTo80, whose form is posted with the password fields left empty.
            DBSession.CleanSessions();
            // Builds by hand the session Login would leave for the upgrade: a fresh session for
            // the customer plus both forms of the legacy password.
            DBSession.Establish("127.0.0.1", iCustomerID.ToString());
            DBSession.Set("CustomerID", iCustomerID.ToString());
            DBSession.Set("LEGACYPWDENC", sPassword);
            DBSession.Set("LEGACYPWD", "Old1");
            UserManagementController users = PortalRequest.Controller(new UserManagementController());
            User form = (User)((ViewResult)users.UpgradeTo80()).Model;
            // The form is prefilled with the legacy row's email and the customer's address, and
            // the session mask is the legacy Features 5.
            Assert.Equal(new object[] { "old52301@portal.test", "1 Main Street", 5 }, new object[] { form.Email, form.Address, Session.FeatureMask });
            // (The sign-in cookie it sets last needs the hosted site.)
            users.UserProfileUpgrade("", form.FirstName, form.LastName, form.Email, form.Phone, form.Address, form.City, form.State, form.Zip, null, null);
            // After the upgrade, the email and old password sign in as an ordinary contact that
            // keeps the mask of 5.
            Assert.Equal(LR.Active, Contact.Login("old52301@portal.test", "Old1"));
            Assert.Equal(5, Session.FeatureMask);
        }

        [Fact]
        public void AManagerListsItsUsersAndSetsTheirRights()
        {
            Seed(52400, 511);
            AddContact(52411, 52401, 1);
            // The customer's features drop from 511 to 255 before sign-in, and the header flags
            // below are read under them.
            TestDb.Exec("UPDATE WebARCustomerFeatures SET Features = 255 WHERE CustomerID = 52401");
            Contact.Login("c52410@portal.test", PWD);
            // The manager may manage the other contact of its customer but not itself.
            Assert.True(Contact.CanManageContact(52411));
            Assert.False(Contact.CanManageContact(52410));

            // UserManagement Users and UserProfile (of a managed contact), as the actions load them.
            UserList users = new UserList();
            users.Load(false);
            // Only 52411 is listed; the signed-in manager is left out of its own list.
            Assert.Equal("52411 c52411@portal.test", $"{users.Users.Single().UserID} {users.Users[0].Email}");
            // Rights are set per contact and customer; PropagateToLocationsRight reads null
            // because it is never set.
            Contact.UpdateContactRight(52411, 52401, "SalesOrders", true);
            Contact.UpdateContactRight(52411, 52401, "Equipment", false);
            User user = new User();
            user.Load(52411);
            // The header flags show the manager's own rights at that customer; with its features
            // at 255, ShowPropagation comes back false.
            UserCustomer customer = user.Customers.Single();
            Assert.Equal(new object[] { 52401, true, false, true, null }, new object[] { customer.CustomerID, customer.Linked, customer.EquipmentRight, customer.SalesOrdersRight, customer.PropagateToLocationsRight });
            // The headers: the manager's own rights there (LoadCustomerAccess's pivot of the customer's features).
            Assert.Equal(new[] { true, true, true, false }, new[] { user.ShowEquip, user.ShowOrderByCat, user.ShowManagement, user.ShowPropagation });

            Contact.Data data = Contact.GetContactData(52411);
            data.Active = false;
            // Saving Active false through DataSave hides 52411 from Load(false), while Load(true)
            // still lists it.
            Contact.DataSave(data, "52401");
            users = new UserList();
            users.Load(false);
            Assert.Empty(users.Users);
            users.Load(true);
            Assert.Single(users.Users);
            user = new User();
            // The manager's own record reads its customer name and city from the customer row.
            user.Load(52410);
            Assert.Equal("Portal 52401 Dayton", user.Customer + " " + user.LocationCity);
        }

        [Fact]
        public void AProfileSaveRefusesWeakOrReusedPasswordsAndBadData()
        {
            Seed(52500, 1);
            AddContact(52511, 52501, 1);
            Contact.Login("c52510@portal.test", PWD);
            // weakpass12 fails the strength rule.
            Assert.False(PasswordStrengthHelper.IsPasswordAbideStrengthRule("weakpass12"));
            // A wrong current password and a reuse of the current one are each refused with their
            // error code. A real change then passes, and changing back to PWD is refused as well.
            Assert.False(Contact.ChangePassword(52510, "not it", "N3w!Password", false, out string sError));
            Assert.Equal("CURRENT_PASSWORD_DOES_NOT_VALIDATE", sError);
            Assert.False(Contact.ChangePassword(52510, PWD, PWD, false, out sError));
            Assert.Equal("PRIOR_PASSWORD_REUSE_ERROR", sError);
            Assert.True(Contact.ChangePassword(52510, PWD, "N3w!Password", false, out sError));
            Assert.False(Contact.ChangePassword(52510, "N3w!Password", PWD, false, out sError));
            Assert.Equal(LR.Active, Contact.Login("c52510@portal.test", "N3w!Password"));
            // ValidateCurrentPassword: the signed-in user's own password, and no one else's.
            UserManagementController users = PortalRequest.Controller(new UserManagementController());
            // Checks against the signed-in user, so 52511's own correct password still answers
            // false.
            Assert.Equal(new[] { true, false }, new[] { (bool)((JsonResult)users.ValidateCurrentPassword("c52510@portal.test", "N3w!Password")).Data,
                (bool)((JsonResult)users.ValidateCurrentPassword("c52511@portal.test", PWD)).Data });

            // UserProfileSave with the phone left empty (bound as null): the form's own rule answers.
            User profile = new User { UserID = 52510, FirstName = "F", LastName = "L", Phone = null, Address = "1 Main Street", City = "Dayton", State = "OH", Zip = "45402" };
            JsonResult saved = (JsonResult)PortalRequest.Controller(new UserManagementController()).UserProfileSave(profile);
            // The null phone is caught by the form's own check, whose message holds two spaces
            // exactly as asserted.
            Assert.Equal("Please enter valid  phone ", ((DGAjaxResponse)saved.Data).ResponseMessage);

            Contact.Data data = Contact.GetContactData(52510);
            // Each row holds an email, a customer ID string and the expected message: an empty
            // email, another contact's email, and no customer ID, each thrown as
            // InformationalException.
            foreach (string[] c in new[] { new[] { "", "52501", "EMAIL_ADDRESS_CANNOT_BE_EMPTY" }, new[] { "c52511@portal.test", "52501", "EMAIL_ADDRESS_IS_ALREADY_BEING_USED" },
                new[] { "c52510@portal.test", "", "USER_NOT_LINKED_SAVE_NOT_VALID" } })
            {
                data.Email = c[0];
                Assert.Equal(c[2], Assert.Throws<InformationalException>(() => Contact.DataSave(data, c[1])).Message);
            }
        }

        [Fact]
        public void LocationsAreListedSwitchedAndSearched()
        {
            // Contact 52610 links to 52601 with rights 9 and to 52602 with 11. 52602 has 52601 as
            // MasterCustomerID and features 3. 52603 has neither a link nor a features row.
            Seed(52600, 9);
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, MasterCustomerID) VALUES (52602, 'P52602', 'Portal 52602', 52601), (52603, 'P52603', 'Portal 52603', NULL)");
            TestDb.Exec("INSERT INTO WebARCustomerFeatures (CustomerID, Features) VALUES (52602, 3)");
            TestDb.Exec("INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES (52602, 52610, 11)");
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, SerialNumber, CustomerID, IsMetered) VALUES (52601, 'EQ52601', 'SN52601', 52602, 1)");
            Contact.Login("c52610@portal.test", PWD);

            Results rs = Rows("EXEC einfo_Contact_Location_List 52610");
            // Reads each row's CustomerID in turn: the list begins with -52601, the negated ID of
            // 52601, then 52601 and 52602.
            Assert.Equal(new[] { -52601, 52601, 52602 }, Enumerable.Range(0, rs.RecordCount()).Select(i => { int id = rs.FieldValueInt("CustomerID"); rs.MoveNext(); return id; }));
            Customer.ChangeLocation(52602);
            // Switching to 52602 gives the session that location and a mask of 3.
            Assert.Equal(new[] { 52602, 3 }, new[] { Session.CustomerID, Session.FeatureMask });
            // Passing true puts the session in master mode with 52601 as the master customer.
            Customer.ChangeLocation(52601, true);
            Assert.True(Session.IsMasterMode);
            Assert.Equal(52601, Session.MasterCustomerID);
            Customer.ChangeLocation(52603);
            // 52603 has no link to the contact, so its mask is 0.
            Assert.Equal(0, Session.FeatureMask);

            // The partial serial SN5260 finds equipment 52601 and reports its location 52602,
            // WebFeatures 3 and the metered flag.
            rs = Rows("EXEC einfo_Service_FindLocationBySerialNumber 52610, 'SN5260'");
            Assert.Equal(new[] { 52601, 52602, 3 }, new[] { rs.FieldValueInt("EquipmentID"), rs.FieldValueInt("CustomerID"), rs.NZFieldValueInt("WebFeatures") });
            Assert.True(rs.NZFieldValueBool("IsMetered"));

            // LocationSearchAction's jumps: to the found equipment's location, and on to each page
            // with the equipment under the name that page reads.
            GatewayController gateway = PortalRequest.Controller(new GatewayController());
            // meter redirects to Meters with the equipment number as Text, service to
            // ServiceCallAdd with the equipment ID as eqID; the jump also moves the session to
            // location 52602.
            RouteValueDictionary meter = ((RedirectToRouteResult)gateway.LocationSearchAction(52601, "EQ52601", 52602, "meter")).RouteValues;
            RouteValueDictionary call = ((RedirectToRouteResult)gateway.LocationSearchAction(52601, "EQ52601", 52602, "service")).RouteValues;
            Assert.Equal(new object[] { "Meters", "EQ52601", "ServiceCallAdd", 52601 }, new[] { meter["action"], meter["Text"], call["action"], call["eqID"] });
            TestDb.OpenCompany();
            Assert.Equal(52602, Session.CustomerID);
        }

        [Fact]
        public void SignUpMakesALoginWithTheMatchedCustomersRights()
        {
            Seed(52700, 0);
            int iContactID = 0;
            // A new email fills iContactID through ref, and the signup below uses that ID.
            Contact.EmailUniqueCheck("new52700@portal.test", "New", "Person", ref iContactID);
            string sNumber = "", sName = "Portal 52701", sAddress = "1 Main St.", sCity = "dayton", sState = "OH", sZip = "45402";
            // A lowercase city and St. for Street still match customer 52701, and the empty number
            // comes back filled with P52701.
            Assert.Equal(52701, WebUtils.ValidateCustomerInfo(ref sNumber, ref sName, ref sAddress, ref sCity, ref sState, ref sZip));
            Assert.Equal("P52701", sNumber);

            Signup signup = new Signup { ContactSignupID = iContactID.ToString(), CustomerSignupID = "52701", Email = "new52700@portal.test", FirstName = "New", LastName = "Person", Password = PWD };
            // SetUpNewAccount answers True with an empty message; the new login signs in with mask
            // 127, and its email no longer passes the unique check.
            Assert.Equal(new[] { "True", "" }, signup.SetUpNewAccount());
            Assert.Equal(LR.Active, Contact.Login("new52700@portal.test", PWD));
            Assert.Equal(127, Session.FeatureMask);
            Assert.Throws<InformationalException>(() => Contact.EmailUniqueCheck("new52700@portal.test", "New", "Person", ref iContactID));

            // SignupProcessing with the address left empty (bound as null): no login is made.
            string[] answer = (string[])((JsonResult)PortalRequest.Controller(new GatewayController()).SignupProcessing("new52701@portal.test", "New", "Person", "",
                2, null, "Portal 52701", null, "Dayton", "OH", "45402", PWD)).Data;
            // With a null address, answer[2] comes back False and answer[4] null, and the email
            // cannot sign in afterwards.
            Assert.Equal(new[] { "False", null }, new[] { answer[2], answer[4] });
            Assert.Equal(LR.NotVerifiedPassword, Contact.Login("new52701@portal.test", PWD));
        }

        [Fact]
        public void DashboardCardsCountTheCustomersDocuments()
        {
            Seed(52800, 511);
            Contact.Login("c52810@portal.test", PWD);
            // Invoice I1 is current with a balance of 40 and I2 is old and paid, so CurrentBalance
            // is 40, Invoices30 counts 1 and InvoiceHistory 2.
            TestDb.Exec("INSERT INTO ARInvoices (InvoiceID, InvoiceNumber, CustomerID, InvoiceDate, Balance) VALUES (52801, 'I1', 52801, NOW(), 40), (52802, 'I2', 52801, '2020-01-01', 0)");
            // E1 has a contract and an overdue meter date and E2 has neither, giving 1 on
            // contract, 1 off, and 1 meter due.
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID, ContractID, IsMetered, NextMeterReadDate) VALUES (52801, 'E1', 52801, 1, 1, '2020-01-01'), (52802, 'E2', 52801, NULL, 0, NULL)");
            TestDb.Exec("INSERT INTO SOOrders (SOID, SONumber, CustomerID, Date) VALUES (52801, 'S1', 52801, NOW())");
            // Detail 52801 is unshipped, 52802 shipped and 52803 back-ordered.
            TestDb.Exec("INSERT INTO SOOrderDetails (DetailID, SOID, ItemID, Quantity, Shipped, BackOrdered) VALUES (52801, 52801, 1, 2, 0, 0), (52802, 52801, 2, 1, 1, 0), (52803, 52801, 3, 2, 0, 2)");
            TestDb.Exec("INSERT INTO SCServiceCalls (CallID, CallNumber, CustomerID, Status, CallOpenDate) VALUES (52801, 'C1', 52801, 'P', NOW()), (52802, 'C2', 52801, 'H', NOW()), (52803, 'C3', 52801, 'I', NOW())");
            TestDb.Exec("INSERT INTO SCEquipmentMoveOrders (MoveOrderID, EquipmentID, CustomerID, RequestDate) VALUES (52801, 52801, 52801, NOW())");
            TestDb.Exec("INSERT INTO WebNotifications (NotificationID, CallID, Created) VALUES (52801, 52801, NOW())");
            TestDb.Exec("INSERT INTO ARCustomerPaymentMethods (PaymentMethodID, CustomerID) VALUES (52801, 52801)");

            // The SQL GatewayController's Get*Data methods send.
            Results rs = Rows("EXEC Web_CustomerAcctSummary 52801");
            // No credit limit is seeded, and CreditLimit reads -1.
            Assert.Equal(new[] { 40, -1, 1, 2 }, new[] { (int)rs.NZFieldValueDouble("CurrentBalance"), (int)rs.NZFieldValueDouble("CreditLimit"), rs.NZFieldValueInt("Invoices30"), rs.NZFieldValueInt("InvoiceHistory") });
            Assert.False(rs.NZFieldValueBool("AccountStat"));
            rs = Rows("EXEC Web_CustomerEquipmentSummary 52801, 0");
            Assert.Equal(new[] { 2, 1, 1 }, new[] { rs.NZFieldValueInt("Total"), rs.NZFieldValueInt("OnContract"), rs.NZFieldValueInt("OffContract") });
            rs = Rows("EXEC Web_GetMeterInfo 52801, 0, 1, ''");
            Assert.Equal(new[] { 1, 1 }, new[] { rs.NZFieldValueInt("MetersDue"), rs.NZFieldValueInt("MetersAll") });
            rs = Rows("EXEC Web_CustomerOrderSummary 52801, '', 0");
            Assert.Equal(new[] { 1, 0, 1, 1, 1, 1 }, new[] { "New", "Picked", "Shipped", "Backordered", "NewOrders", "OrdersHistory" }.Select(rs.NZFieldValueInt));
            rs = Rows("EXEC Web_CustomerServiceSummary 52801, 0, 1, 0, 1, 1");
            Assert.Equal(new[] { 1, 1, 0, 1, 3 }, new[] { "Pending", "OnHold", "Cleared", "Invoiced", "TotalCalls" }.Select(rs.NZFieldValueInt));
            Assert.Equal(1, Rows("EXEC einfo_AssetMngmt_GetEquipmentMove_Count 52801, 0").NZFieldValueInt("Rows"));
            // The doubled quotes make SQL pass the list 'P','S','D' as a single string argument.
            Assert.Equal(1, Rows("EXEC einfo_Notification_GetUnreadMsgCount 52801, 52810, 0, '''P'',''S'',''D'''").NZFieldValueInt("UnreadMessages"));
            Assert.Equal(1, Rows("EXEC einfo_Customer_PaymentMethodsCount 52801").NZFieldValueInt("Count"));
            Assert.Equal("Portal 52801", Rows("EXEC einfo_Profile_Info 52801, 52810").FieldValueString("CustomerName"));

            // The output parameter @Exists is read back after ExecuteCommand and must be true for
            // this customer.
            Command cmd = new Command();
            cmd.SetProcedure("Web_ARUnscheduledInvoiceExists");
            cmd.AddInt("@CustomerID", 52801);
            cmd.AddBool("@Exists", false, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(cmd);
            Assert.True(cmd.ParameterBool("@Exists"));
        }
    }
}
