using System;
using System.Configuration;
using System.Linq;
using System.Web;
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

        // As MobileController's CheckEncryption reads a key: "token:customerID", encrypted.
        private static bool CheckEncryption(string key, out int customerID)
        {
            customerID = 0;
            try
            {
                string[] keyParts = new DGUtils().Decrypt(HttpUtility.UrlDecode(key).Replace(" ", "+"), "QRCodeAccess").Split(':');
                customerID = keyParts.Length == 2 ? Convert.ToInt32(keyParts[1]) : 0;
                return keyParts.Length == 2 && ConfigurationManager.AppSettings["MobileAccessToken"].Equals(keyParts[0]);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // QRScan's lookup of the scanned equipment number.
        private static int EquipmentIDOf(string sNumber)
        {
            SQLString fetchString = new SQLString("SELECT EquipmentID FROM SCEquipments WHERE EquipmentNumber = [@Key]");
            fetchString.addString("@Key", sNumber);
            return Connection.ExecuteSQLStringWithRs(fetchString, out Results r) ? r.NZFieldValueInt("EquipmentID") : 0;
        }

        [Fact]
        public void AScannedLabelsKeyOpensTheEquipmentAndAnAlteredOneIsRefused()
        {
            Seed(43500, 1);

            // QRScan: the key (no customer) and the hash of the equipment found by its number.
            string encrypted = HttpUtility.UrlEncode(new DGUtils().Encrypt(ConfigurationManager.AppSettings["MobileAccessToken"] + ":0", "QRCodeAccess"));
            Assert.Equal(new[] { 43501, 0 }, new[] { EquipmentIDOf("E43501"), EquipmentIDOf("E43599") });
            string hValue = UIHash.CreateSha256Hash(43501, encrypted), key = HttpUtility.UrlDecode(encrypted);

            // Equipment: the hash and the key are checked.
            Assert.True(UIHash.ValidateSha256Hash(hValue, 43501, HttpUtility.UrlEncode(key)));
            Assert.True(CheckEncryption(key, out int customerID));
            Assert.Equal(0, customerID);
            Assert.False(UIHash.ValidateSha256Hash(hValue, 43502, HttpUtility.UrlEncode(key)));
            string altered = (key[0] == 'A' ? "B" : "A") + key.Substring(1);
            Assert.False(UIHash.ValidateSha256Hash(hValue, 43501, HttpUtility.UrlEncode(altered)));
            Assert.False(CheckEncryption(altered, out customerID));
            Assert.False(CheckEncryption(key.Substring(1), out customerID));
            Assert.False(CheckEncryption(new DGUtils().Encrypt("Other:0", "QRCodeAccess"), out customerID));

            // A key with no customer opens the equipment for a signed-in contact of its customer only.
            Contact.CreateLoginSession(43510, 43501);
            Equipment e = new Equipment();
            Assert.False(e.ContactEquipmentMatch(43502, Session.ContactID, out customerID));
            Assert.True(e.ContactEquipmentMatch(43501, Session.ContactID, out customerID));
            Contact.CreateLoginSession(Session.ContactID, customerID);
            DBSession.Set("Features", (Session.FeatureMask | (int)Rights.ServiceContract).ToString());
            Assert.Equal(new[] { 43501, 3 }, new[] { Session.CustomerID, Session.FeatureMask });
            e.Load(43501, -100);
            Assert.Equal(new[] { "E43501", "Mobile 43501" }, new[] { e.EquipmentNumber, e.CustomerName });
            Equipment none = new Equipment();
            none.Load(43599, -100);
            Assert.Equal("", none.EquipmentNumber);
        }

        [Fact]
        public void MetersACallAndASupplyOrderArePlacedFromAnEquipmentsPages()
        {
            Seed(43600, 1);
            Contact.CreateLoginSession(43610, 43601);

            // Meters: the page grants the meters right to read the equipment's meters.
            Customer.ChangeLocation(43601);
            EquipmentList equipments = new EquipmentList();
            equipments.LoadForMeters(2, "E43601");
            Assert.Empty(equipments.Equipments);
            DBSession.Set("Features", (Session.FeatureMask | (int)Rights.Meters).ToString());
            equipments.LoadForMeters(2, "E43601");
            Assert.Equal(43601, equipments.Equipments.Single().Meters.Single().MeterID);
            MeterReading meter = new MeterReading { MeterID = 43601, DisplayReading = 150 };
            meter.Validate();
            Assert.Equal(new[] { 0, 150 }, new[] { meter.SeverityType, (int)meter.ActualReading });

            // ServiceCall (GET), then the page's post.
            DBSession.Set("Features", (Session.FeatureMask | (int)Rights.ServiceContract).ToString());
            ServiceCall call = new ServiceCall();
            call.LoadContact();
            Equipment e = new Equipment();
            e.Load(43601, -100);
            call.CallerContactID = Session.ContactID;
            call.EquipmentID = e.EquipmentID;
            call.PONumber = Sales.GetBlanketPO();
            ServiceCall posted = new ServiceCall { EquipmentID = call.EquipmentID, CallerContactID = call.CallerContactID, Caller = call.Caller, Phone = call.Phone,
                Email = call.Email, PONumber = call.PONumber, Description = "No power" };
            posted.Save(false);
            Assert.Equal(new[] { "P", "E43601", "Ann Field", "555-0110", "BPO-43600", "Mobile 43601" },
                new[] { posted.Status, posted.EquipmentNumber, posted.Caller, posted.Phone, posted.PONumber, posted.CustomerName });

            // SupplyOrder, SalesOrderItems and SalesOrderSave, with the last-invoice check of each line.
            SalesOrder order = new SalesOrder();
            order.Load(0, true);
            ItemList itemList = new ItemList();
            itemList.Load(ItemListSelectionModes.ByEquipment, 43601, 0);
            Assert.Equal("TN-43602", itemList.Items.Single().ItemNumber);
            itemList.Items[0].Quantity = 2;
            order.Items = itemList.Items;
            order.Save();
            Assert.Equal(new object[] { 43601, "TN-43602 2 43601", 20.0 }, new object[] { order.ShipToID, $"{order.Items.Single().ItemNumber} {order.Items[0].Quantity} {order.Items[0].EquipmentID}", order.SalesOrderTotal });
            Assert.Equal("", new LastSalesServiceInvoiceInformation(order.CustomerID ?? order.ShipToID, order.ShipToID, DateTime.Now, order.Items[0].ItemID, order.Items[0].EquipmentID).WarningMessage);
        }
    }
}
