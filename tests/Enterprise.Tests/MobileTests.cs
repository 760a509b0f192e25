/*
 * Drives MobileController's QR pages and the models they call against rows seeded straight into
 * the database under a base ID per test. Each test calls the actions or models in the order a
 * phone would: scanning a label, opening the equipment, signing in, then reading meters, placing a
 * call or a supply order. Keys are built with DGUtils.Encrypt under "QRCodeAccess". The session
 * that Contact.CreateLoginSession and DBSession.Set build is shared by every model call that
 * follows it, so those calls must come first.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using DaltaVik.CustomerUI.Controllers;
using DaltaVik.CustomerUI.Domain;
using DaltaVik.CustomerUI.Models;
using DG.DB;
using DG.EA.BL;
using einfo;
using einfoAPP.Common;
using Xunit;
using Rights = Globals.Environment.Constants.enmRightsFeatures;
using Session = Globals.Environment.Session;

namespace Enterprise.Tests
{
    /// <summary>
    /// The mobile QR pages (P17) behind the licence, as MobileController calls the models. Each test
    /// owns the IDs b .. b+99 (b from 43500 up): customer b+1 and its equipment b+1, contact b+10.
    /// </summary>
    public class MobileTests
    {
        /// <summary>
        /// Writes the rows the mobile pages read, all offset from b. Customer b+1 has a blanket PO
        /// of BPO-b, so b=43600 gives BPO-43600, and customer b+2 has none. Only b+1 gets a
        /// features row. Contact b+10 links to b+1 with iRights. Copier item b+1 has toner b+2 at
        /// price 10 as its supply. Metered equipment b+1 sits at customer b+1 and unmetered b+2 at
        /// b+2. A single meter on b+1 was last read at 100 five days ago.
        /// </summary>
        private static void Seed(int b, int iRights)
        {
            new PortalRequest();
            TestDb.Exec($"INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, Address, BlanketPO) VALUES ({b + 1}, 'M{b + 1}', 'Mobile {b + 1}', '2 Oak Street', 'BPO-{b}'), ({b + 2}, 'M{b + 2}', 'Other {b + 2}', NULL, NULL)");
            TestDb.Exec($"INSERT INTO WebARCustomerFeatures (CustomerID, Features) VALUES ({b + 1}, 511)");
            TestDb.Exec($"INSERT INTO CMContacts (ContactID, FirstName, LastName, Email, Phone1, Active) VALUES ({b + 10}, 'Ann', 'Field', 'a{b + 10}@mobile.test', '555-0110', 1)");
            TestDb.Exec($"INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES ({b + 1}, {b + 10}, {iRights})");
            TestDb.Exec($"INSERT INTO ICItems (ItemID, Item, Description, Price) VALUES ({b + 1}, 'MX-{b + 1}', 'Copier', 0), ({b + 2}, 'TN-{b + 2}', 'Toner', 10)");
            TestDb.Exec($"INSERT INTO ICItemSupplies (ItemID, SupplyItemID) VALUES ({b + 1}, {b + 2})");
            TestDb.Exec($"INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID, ItemID, IsMetered) VALUES ({b + 1}, 'E{b + 1}', {b + 1}, {b + 1}, 1), ({b + 2}, 'E{b + 2}', {b + 2}, {b + 1}, 0)");
            TestDb.Exec($"INSERT INTO MTMeters (MeterID, EquipmentID, MeterType, LastDisplay, LastActual, LastReadingDate) VALUES ({b + 1}, {b + 1}, 'Black', 100, 100, DATE_ADD(NOW(), INTERVAL -5 DAY))");
        }

        [Fact]
        public void AScannedLabelsKeyOpensTheEquipmentAndAnAlteredOneIsRefused()
        {
            Seed(43500, 1);
            MobileController mobile = PortalRequest.Controller(new MobileController());
            // Casts each action result to RedirectToRouteResult, so an action that renders a view
            // instead makes the cast throw and the assertion fail; otherwise it returns the route
            // values the redirect carries.
            Func<ActionResult, RouteValueDictionary> to = r => ((RedirectToRouteResult)r).RouteValues;

            // QRScan: the key (no customer) and the hash of the equipment found by its number.
            RouteValueDictionary scan = to(mobile.QRScan("E43501"));
            // A known number redirects to Equipment with its ID, while E43599, never seeded, comes
            // back with errorCode 9; expected and actual values are paired in arrays so one
            // Assert.Equal covers all three.
            Assert.Equal(new object[] { "Equipment", 43501, 9 }, new[] { scan["action"], scan["id"], to(mobile.QRScan("E43599"))["errorCode"] });
            // Both values are reused below, so the same key with the wrong ID, or an altered key
            // with the right hash, can be shown to fail the check.
            string key = (string)scan["key"], hValue = (string)scan["hValue"];

            // Equipment: the hash and the key are checked (CheckEncryption); a key with no customer
            // sends a visitor to sign in.
            Assert.Equal("Login", to(mobile.Equipment(key, 43501, hValue))["action"]);
            // The same key sent to Login renders the sign-in view rather than redirecting with an
            // error.
            Assert.IsType<ViewResult>(mobile.Login(null, key));
            // Flips the first character between A and B so the altered key always differs: a key
            // starting with Q becomes A plus the rest, one starting with A becomes B.
            string altered = (key[0] == 'A' ? "B" : "A") + key.Substring(1);
            // Every case must end on errorCode 1: the right key with equipment 43502 under 43501's
            // hash, the altered key, the key with its first character cut, and a key encrypted
            // from a token other than the MobileAccessToken setting.
            Assert.All(new[] { mobile.Equipment(key, 43502, hValue), mobile.Equipment(altered, 43501, hValue), mobile.Login(null, altered), mobile.Login(null, key.Substring(1)),
                mobile.Login(null, new DGUtils().Encrypt("Other:0", "QRCodeAccess")) }, r => Assert.Equal(1, to(r)["errorCode"]));

            // A label's key carries its customer: the page opens without signing in.
            string label = HttpUtility.UrlEncode(new DGUtils().Encrypt(ConfigurationManager.AppSettings["MobileAccessToken"] + ":43501", "QRCodeAccess"));
            // The action gets the decoded key, but the hash is made from the URL-encoded label,
            // the form a link carries; with both the page renders the equipment's model with no
            // sign-in.
            Equipment shown = (Equipment)((ViewResult)mobile.Equipment(HttpUtility.UrlDecode(label), 43501, UIHash.CreateSha256Hash(43501, label))).Model;
            Assert.Equal("E43501 Mobile 43501", shown.EquipmentNumber + " " + shown.CustomerName);

            // Equipment with no meters to read says so, and an order placed goes back to the equipment list: both keep the key.
            string other = new DGUtils().Encrypt(ConfigurationManager.AppSettings["MobileAccessToken"] + ":43502", "QRCodeAccess");
            // Equipment 43502 is not metered and has no meter row, so Meters redirects with
            // errorCode 7; both redirects carry the key back so the phone keeps its access.
            RouteValueDictionary error = to(mobile.Meters(other, 43502, "E43502")), back = to(mobile.SupplyOrder(other));
            Assert.Equal(new object[] { 7, other, 43502, "Equipments", "Mobile", other }, new[] { error["errorCode"], error["key"], error["id"], back["action"], back["controller"], back["key"] });
            TestDb.OpenCompany();

            // A key with no customer opens the equipment for a signed-in contact of its customer only.
            Contact.CreateLoginSession(43510, 43501);
            Equipment e = new Equipment();
            // The session above belongs to contact 43510 at customer 43501, its only link.
            // Equipment 43502 belongs to customer 43502, so the match fails; 43501 matches and
            // hands its customer back through the out parameter.
            Assert.False(e.ContactEquipmentMatch(43502, Session.ContactID, out int customerID));
            Assert.True(e.ContactEquipmentMatch(43501, Session.ContactID, out customerID));
            Contact.CreateLoginSession(Session.ContactID, customerID);
            // The session is rebuilt at the matched customer, then SERVICE is added to the stored
            // features, so the asserted mask 3 is the seeded 1 joined with that right.
            DBSession.Set("Features", (Session.FeatureMask | (int)Rights.SERVICE).ToString());
            Assert.Equal(new[] { 43501, 3 }, new[] { Session.CustomerID, Session.FeatureMask });
            // Load fills the number and customer name for equipment that exists; for 43599, never
            // seeded, the number stays empty instead of throwing.
            e.Load(43501, -100);
            Assert.Equal(new[] { "E43501", "Mobile 43501" }, new[] { e.EquipmentNumber, e.CustomerName });
            Equipment none = new Equipment();
            none.Load(43599, -100);
            Assert.Equal("", none.EquipmentNumber);
        }

        [Fact]
        public void AProfileIsSavedByItsSignedInUserAndNotForAnotherContact()
        {
            // Contact 43710 comes from Seed at customer 43701, while 43711 is added under customer
            // 43702, so the signed-in user has no link to it.
            Seed(43700, 1);
            TestDb.Exec("INSERT INTO CMContacts (ContactID, FirstName, LastName, Email, Active) VALUES (43711, 'Bo', 'Other', 'b43711@mobile.test', 1)");
            TestDb.Exec("INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES (43702, 43711, 1)");
            // An empty current password with true as the fourth argument sets each contact's
            // starting password.
            Assert.True(Contact.ChangePassword(43710, "", "Str0ng!Passw0rd", true, out string sError));
            Assert.True(Contact.ChangePassword(43711, "", "Str0ng!Passw0rd", true, out sError));
            Assert.Equal(Contact.LoginResult.Active, Contact.Login("a43710@mobile.test", "Str0ng!Passw0rd"));
            MobileController mobile = PortalRequest.Controller(new MobileController());
            // The profile save takes the signed-in user from HttpContext.Current.User, so its name
            // is set to 43710's email.
            HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity("a43710@mobile.test"), new string[0]);

            // Posts a password change for the given user ID with the shared current password and
            // returns the response's IsSuccess.
            Func<int, bool> save = id => ((DGAjaxResponse)((JsonResult)mobile.UserProfileSave(new User { UserID = id, ChangePassword = true,
                CurrentPassword = "Str0ng!Passw0rd", NewPassword = "N3w!Password" })).Data).IsSuccess;
            // The array initializer runs save(43711) first: it must fail and leave 43711's
            // password alone, and only then does 43710's own save succeed.
            Assert.Equal(new[] { false, true }, new[] { save(43711), save(43710) });
            // 43711 still signs in with its old password and 43710 with the new one, which shows
            // which record each save touched.
            Assert.Equal(Contact.LoginResult.Active, Contact.Login("b43711@mobile.test", "Str0ng!Passw0rd"));
            Assert.Equal(Contact.LoginResult.Active, Contact.Login("a43710@mobile.test", "N3w!Password"));
        }

        [Fact]
        public void MetersACallAndASupplyOrderArePlacedFromAnEquipmentsPages()
        {
            Seed(43600, 1);
            Contact.CreateLoginSession(43610, 43601);

            // Meters: the page grants the meters right to read the equipment's meters.
            Customer.ChangeLocation(43601);
            EquipmentList equipments = new EquipmentList();
            // After ChangeLocation the mask is the contact's seeded 1, so LoadForMeters lists
            // nothing until METERS is added to the stored features.
            equipments.LoadForMeters(2, "E43601");
            Assert.Empty(equipments.Equipments);
            DBSession.Set("Features", (Session.FeatureMask | (int)Rights.METERS).ToString());
            equipments.LoadForMeters(2, "E43601");
            Assert.Equal(43601, equipments.Equipments.Single().Meters.Single().MeterID);
            MeterReading meter = new MeterReading { MeterID = 43601, DisplayReading = 150 };
            // A display of 150 over the last reading of 100 passes with SeverityType 0, and
            // ActualReading takes the display value.
            meter.Validate();
            Assert.Equal(new[] { 0, 150 }, new[] { meter.SeverityType, (int)meter.ActualReading });

            // ServiceCall (GET), then the page's post.
            DBSession.Set("Features", (Session.FeatureMask | (int)Rights.SERVICE).ToString());
            ServiceCall call = new ServiceCall();
            // LoadContact fills Caller, Phone and Email from the signed-in contact, and the posted
            // call copies them as the page's form would.
            call.LoadContact();
            Equipment e = new Equipment();
            e.Load(43601, -100);
            call.CallerContactID = Session.ContactID;
            call.EquipmentID = e.EquipmentID;
            // GetBlanketPO returns customer 43601's blanket PO, seeded as BPO-43600 because Seed
            // uses b rather than b+1.
            call.PONumber = Sales.GetBlanketPO();
            ServiceCall posted = new ServiceCall { EquipmentID = call.EquipmentID, CallerContactID = call.CallerContactID, Caller = call.Caller, Phone = call.Phone,
                Email = call.Email, PONumber = call.PONumber, Description = "No power" };
            // After Save(false) the call reads back with status P, with the equipment number and
            // customer name filled in.
            posted.Save(false);
            Assert.Equal(new[] { "P", "E43601", "Ann Field", "555-0110", "BPO-43600", "Mobile 43601" },
                new[] { posted.Status, posted.EquipmentNumber, posted.Caller, posted.Phone, posted.PONumber, posted.CustomerName });

            // SupplyOrder, SalesOrderItems and SalesOrderSave, with the last-invoice check of each line.
            SalesOrder order = new SalesOrder();
            order.Load(0, true);
            ItemList itemList = new ItemList();
            // Items by equipment lists the supplies of the equipment's item, here only toner 43602
            // of copier 43601.
            itemList.Load(ItemListSelectionModes.ByEquipment, 43601, 0);
            Assert.Equal("TN-43602", itemList.Items.Single().ItemNumber);
            itemList.Items[0].Quantity = 2;
            order.Items = itemList.Items;
            // SalesOrderSave answers the string "true" and sets the ship-to to the equipment's
            // customer; two toners at 10 make the total of 20.0.
            Assert.Equal("true", PortalRequest.Controller(new MobileController()).SalesOrderSave(order));
            Assert.Equal(new object[] { 43601, "TN-43602 2 43601", 20.0 }, new object[] { order.ShipToID, $"{order.Items.Single().ItemNumber} {order.Items[0].Quantity} {order.Items[0].EquipmentID}", order.SalesOrderTotal });
        }
    }
}
