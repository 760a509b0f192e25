/*
 * Drives the portal's equipment models and controllers against the test database as a signed-in
 * contact. Seed writes a customer, its feature row, a contact linked to that customer with the
 * rights value under test, and a copier and a toner item, then signs the contact in. Every later
 * Load, Save or controller call therefore runs in that session. The tests add their own equipment,
 * calls, notes, move orders and meters, then read the results back through the same models.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using DaltaVik.CustomerUI.Controllers;
using DaltaVik.CustomerUI.HtmlHelpers;
using DaltaVik.CustomerUI.Models;
using DaltaVik.CustomerUI.Resources;
using DG.DB;
using einfo;
using Xunit;
using Rights = Globals.Environment.Constants.enmRightsFeatures;
using Session = Globals.Environment.Session;

namespace Enterprise.Tests
{
    /// <summary>
    /// Portal service pages: equipment, QR code labels, move orders and meters (P12-P15), behind the
    /// licence. Each test owns the IDs b .. b+99 (b from 42000 up): customer b+1, contact b+10.
    /// </summary>
    public class EquipmentTests
    {
        /// <summary>
        /// iRights goes into the contact's WebFeatures and is the value the tests vary. The
        /// customer's feature row is always written with 511.
        /// </summary>
        private static void Seed(int b, int iRights)
        {
            new PortalRequest();
            TestDb.Exec($"INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, Address, City, State, Zip) VALUES ({b + 1}, 'Q{b + 1}', 'Service {b + 1}', '5 Elm Street', 'Dayton', 'OH', '45402')");
            TestDb.Exec($"INSERT INTO WebARCustomerFeatures (CustomerID, Features) VALUES ({b + 1}, 511)");
            TestDb.Exec($"INSERT INTO CMContacts (ContactID, FirstName, LastName, Email, Active) VALUES ({b + 10}, 'Sam', 'Tech', 's{b + 10}@svc.test', 1)");
            TestDb.Exec($"INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES ({b + 1}, {b + 10}, {iRights})");
            TestDb.Exec($"INSERT INTO ICItems (ItemID, Item, Description) VALUES ({b + 1}, 'MX-{b + 1}', 'Copier'), ({b + 2}, 'TN-{b + 2}', 'Toner')");
            // The login comes last, after the contact and its link to the customer exist.
            Contact.CreateLoginSession(b + 10, b + 1);
        }

        /// <summary>
        /// Items mixed into a list carry no EquipmentID, so they show by model: TN-42002 is the
        /// toner item, while E42001 is a piece of equipment.
        /// </summary>
        private static string Numbers(EquipmentList list)
        {
            return string.Join(",", list.Equipments.Select(e => e.EquipmentID > 0 ? e.EquipmentNumber : e.Model));
        }

        [Fact]
        public void EquipmentListsFollowTheModeTheSearchTheMasterAndTheRight()
        {
            Seed(42000, 1);
            // Customer 42002 is a branch whose master is 42001. Its equipment E42004 shows up only
            // after the location change below.
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, MasterCustomerID) VALUES (42002, 'Q42002', 'Branch', 42001)");
            // E42001 is on contract 1 and E42002 has no contract. E42003 is inactive, and E42004
            // belongs to the branch.
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, SerialNumber, CustomerID, ContractID, ItemID, Active) VALUES (42001, 'E42001', 'SN-A', 42001, 1, 42001, 1), " +
                "(42002, 'E42002', 'SN-B', 42001, NULL, 42001, 1), (42003, 'E42003', 'SN-C', 42001, NULL, 42001, 0), (42004, 'E42004', 'SN-D', 42002, NULL, 42001, 1)");
            // This call on item 42002 is what brings the toner item into lists loaded with items.
            TestDb.Exec("INSERT INTO SCServiceCalls (CallID, CallNumber, CustomerID, ItemID, CallOpenDate) VALUES (42001, 'C42001', 42001, 42002, NOW())");
            Func<int, string, bool, string> load = (iMode, sText, bItems) =>
            {
                EquipmentList list = new EquipmentList();
                list.Load(iMode, sText, bItems, Rights.EQUIPMENT);
                return Numbers(list);
            };
            // Mode All with items lists the called item first, then the customer's active
            // equipment. The inactive E42003 and the branch's E42004 are left out.
            Assert.Equal("TN-42002,E42001,E42002", load(EquipmentListMode.All, "", true));
            Assert.Equal("E42001", load(EquipmentListMode.OnContract, "", false));
            Assert.Equal("E42002", load(EquipmentListMode.OffContract, "", false));
            // Search matches the serial number here. Below, it matches the item description
            // "Copier" regardless of case, which both active pieces share.
            Assert.Equal("E42002", load(EquipmentListMode.Search, "SN-B", true));
            Assert.Equal("E42001,E42002", load(EquipmentListMode.Search, "copier", true));
            // MixItems is the only mode here that keeps the inactive E42003, and EquipmentMix
            // loads the same four entries.
            Assert.Equal("TN-42002,E42001,E42002,E42003", load(EquipmentListMode.MixItems, "", true));
            EquipmentMix mix = new EquipmentMix();
            mix.Load();
            Assert.Equal(4, mix.List.Equipments.Count);

            // After ChangeLocation(42001, true), the All list also takes in the branch's E42004.
            Customer.ChangeLocation(42001, true);
            Assert.Equal("E42001,E42002,E42004", load(EquipmentListMode.All, "", false));
            // With the session's Features set to "2", the list loaded with Rights.EQUIPMENT comes
            // back empty.
            DBSession.Set("Features", "2");
            Assert.Equal("", load(EquipmentListMode.All, "", true));
        }

        [Fact]
        public void OnePieceOfEquipmentLoadsWithItsServiceHistory()
        {
            Seed(42100, 33);
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, Address) VALUES (42102, 'Q42102', 'Other', '9 Oak Road'), (42103, 'Q42103', 'Annex', '7 Pine Lane')");
            TestDb.Exec("INSERT INTO CMContacts (ContactID, FirstName, LastName, Email, Phone1) VALUES (42111, 'Pat', 'Lee', 'pat@svc.test', '555-0101')");
            // E42101 belongs to the seeded customer and has a contact, a location and the meter
            // flag. E42102 belongs to customer 42102, so access to it is refused.
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, SerialNumber, CustomerID, ItemID, ContactID, LocationName, IsMetered) VALUES " +
                "(42101, 'E42101', 'SN-42101', 42101, 42101, 42111, 'Lobby', 1), (42102, 'E42102', 'SN-42102', 42102, 42101, NULL, NULL, 0)");
            // Twelve closed calls are made on E42101, one a day apart, so call 12 is the newest.
            // Call 42113 is open, has no equipment, and is tied to the toner item by the update
            // that follows.
            TestDb.Exec("INSERT INTO SCServiceCalls (CallID, CallNumber, CustomerID, EquipmentID, Status, CallOpenDate, Description) VALUES " +
                string.Join(", ", Enumerable.Range(1, 12).Select(i => $"({42100 + i}, 'C{42100 + i}', 42101, 42101, 'C', DATE_ADD('2030-01-01', INTERVAL {i} DAY), 'Jam {i}')")) +
                ", (42113, 'C42113', 42101, NULL, 'P', NOW(), 'Toner low')");
            TestDb.Exec("UPDATE SCServiceCalls SET ItemID = 42102 WHERE CallID = 42113");

            Equipment e = new Equipment();
            Assert.True(e.CanAccessEquipment(42101));
            Assert.False(e.CanAccessEquipment(42102));
            // With -100 as the second argument, the address is the equipment customer's own.
            e.Load(42101, -100);
            Assert.Equal(new[] { "E42101", "SN-42101", "MX-42101", "Copier", "Service 42101", "Lobby", "5 Elm Street", "Pat Lee", "pat@svc.test", "555-0101" },
                new[] { e.EquipmentNumber, e.SerialNumber, e.Model, e.Description, e.CustomerName, e.LocationName, e.Address, e.Contact, e.Email, e.ContactPhone });
            Assert.True(e.IsMetered);
            // The seeded customer has no IsCompanyCustomer set, so this is false. The primary-note
            // test sets the flag and gets true.
            Assert.False(e.GetCompanyCustomerStatus());
            // With LocationIDOnCall set to 42103 and 42101 as the second argument, the address
            // comes from customer 42103 instead.
            e.LocationIDOnCall = 42103;
            e.Load(42101, 42101);
            Assert.Equal("7 Pine Lane", e.Address);

            // Without the full flag, the history holds the newest 10 of the 12 calls, newest
            // first. GetServiceHistoryCount still counts all 12, and passing true returns all of
            // them.
            e.GetServiceHistory(42101, false);
            Assert.Equal(new[] { 10, 12 }, new[] { e.ServiceHistory.Count, e.GetServiceHistoryCount(42101) });
            Assert.Equal(new[] { "C42112", "Jam 12" }, new[] { e.ServiceHistory[0].CallNumber, e.ServiceHistory[0].Description });
            Equipment full = new Equipment();
            full.GetServiceHistory(42101, true);
            Assert.Equal(12, full.ServiceHistory.Count);

            // 42110 is the seeded contact, so it matches its own customer's equipment and returns
            // customer 42101 in iCustomerID. The other customer's E42102 does not match.
            Assert.True(e.ContactEquipmentMatch(42101, 42110, out int iCustomerID));
            Assert.Equal(42101, iCustomerID);
            Assert.False(e.ContactEquipmentMatch(42102, 42110, out iCustomerID));

            Equipment item = new Equipment();
            // Item 42102, set on the customer's call 42113, can be opened; item 42101 cannot.
            Assert.True(item.CanAccessItem(42102));
            Assert.False(item.CanAccessItem(42101));
            item.LoadItem(42102, "");
            Assert.Equal(new[] { "TN-42102", "Toner", "Service 42101" }, new[] { item.Model, item.Description, item.CustomerName });
        }

        [Fact]
        public void ThePrimaryNoteIsSavedAsServiceControllerSendsIt()
        {
            Seed(42200, 1);
            // Setting IsCompanyCustomer here makes GetCompanyCustomerStatus return true at the
            // end.
            TestDb.Exec("UPDATE ARCustomers SET IsCompanyCustomer = 1 WHERE CustomerID = 42201");
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName) VALUES (42202, 'Q42202', 'Other')");
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID) VALUES (42201, 'E42201', 42201), (42202, 'E42202', 42202)");
            ServiceController service = PortalRequest.Controller(new ServiceController());
            // Saving twice leaves a single note row holding the second text, so the note is
            // replaced rather than added.
            foreach (string sNote in new[] { "Keep dry", "Keep dry\nNo stacking" })
            {
                service.SavePrimaryNote("E42201", sNote);
            }
            // Another customer's equipment keeps its note.
            Assert.Equal(ResErrors.EQUIPMENT_PRIMARY_NOTE_ERROR_MSG, service.SavePrimaryNote("E42202", "Mine").Data);
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "SCEquipmentNotes", "EquipmentID = 42202"));
            Equipment e = new Equipment();
            e.Load(42201, -100);
            // The "\n" sent in reads back joined by Environment.NewLine.
            Assert.Equal("Keep dry" + System.Environment.NewLine + "No stacking", e.PrimaryNote);
            Assert.True(e.GetCompanyCustomerStatus());
            Assert.Equal(1, Connection.GetSingleDBValueNZInt("COUNT(*)", "SCEquipmentNotes", "EquipmentID = 42201"));
        }

        [Fact]
        public void QRCodeLabelsHoldTheEquipmentsMobileAddress()
        {
            Seed(42300, 1);
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, SerialNumber, CustomerID) VALUES (42301, 'E42301', 'SN-1', 42301), (42302, 'E42302', 'SN-2', 42301)");
            // Everything is loaded with items, then every entry is marked with PrintQRCode.
            EquipmentList eqList = new EquipmentList();
            eqList.Load(EquipmentListMode.All, "", true, Rights.EQUIPMENT);
            eqList.Equipments.ForEach(eq => eq.PrintQRCode = true);

            // ServiceController's Equipments (POST) makes a label of each piece marked.
            QRCodeEquipmentList qrList = (QRCodeEquipmentList)((ViewResult)PortalRequest.Controller(new ServiceController()).Equipments(eqList)).Model;
            Assert.Equal(new[] { "E42301", "E42302" }, qrList.Equipments.Select(q => q.EquipmentNumber));

            foreach (QRCodeEquipment label in qrList.Equipments)
            {
                // The label is rendered as an image tag holding a base64 PNG. The PNG is cut out
                // of the tag and decoded by ZXing, and it must read back the label's exact URL.
                string sImg = QRCodeHtmlHelper.QRCode(null, label.QRCodeURL, 4, QRCodeErrorCorrectionLevel.Medium).ToString();
                byte[] png = Convert.FromBase64String(Regex.Match(sImg, "base64,([^\"]+)").Groups[1].Value);
                using (Bitmap bmp = new Bitmap(new MemoryStream(png)))
                {
                    Assert.Equal(label.QRCodeURL, new ZXing.BarcodeReader().Decode(bmp).Text);
                }
                // MobileController.Equipment opens the scanned address.
                System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(new Uri(label.QRCodeURL).Query);
                // The URL points at Mobile/Equipment/{EquipmentID}. The key and hValue from its
                // query go to the mobile action unchanged, and the returned page must show the
                // same equipment.
                Assert.StartsWith("http://localhost/Mobile/Equipment/" + label.EquipmentID + "?", label.QRCodeURL);
                ViewResult page = (ViewResult)PortalRequest.Controller(new MobileController()).Equipment(query["key"], label.EquipmentID, query["hValue"]);
                Assert.Equal(label.EquipmentNumber, ((Equipment)page.Model).EquipmentNumber);
            }
        }

        [Fact]
        public void AMoveOrderIsSavedThenListedWhileOpen()
        {
            Seed(42400, 1);
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName) VALUES (42402, 'Q42402', 'Warehouse')");
            // Linking the seeded contact to 42402 as well gives the order a second location to
            // move to.
            TestDb.Exec("INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES (42402, 42410, 1)");
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID) VALUES (42401, 'E42401', 42401)");

            EquipmentMoveOrder mov = new EquipmentMoveOrder();
            mov.Equipment.Load(EquipmentListMode.All, "", false, Rights.EQUIPMENT);
            mov.LoadLocations();
            Assert.Equal("E42401", Numbers(mov.Equipment));
            // LoadLocations offers both customers the contact is linked to. They are sorted here,
            // so their order does not matter.
            Assert.Equal(new[] { 42401, 42402 }, mov.Locations.Select(l => l.CustomerID).OrderBy(i => i));
            mov.EquipmentID = 42401;
            mov.ToLocationID = 42402;
            mov.RequestDate.Date = new DateTime(2030, 1, 2);
            mov.RequestorName = "Sam Tech";
            mov.Remarks = "Dock 2";
            // Save stores the order and sets mov.MoveOrderID, which is used below to close it. The
            // order lists back with status "O".
            mov.Save();

            EquipmentMoveOrderList movList = new EquipmentMoveOrderList();
            movList.Load(EquipmentMoveOrderListMode.Open, Rights.EQUIPMENT);
            EquipmentMoveOrder saved = Assert.Single(movList.MoveOrders);
            Assert.Equal(new[] { "E42401", "Warehouse", "Sam Tech", "Dock 2", "O" }, new[] { saved.EquipmentNumber, saved.ToLocation, saved.RequestorName, saved.Remarks, saved.Status });
            Assert.Equal(new DateTime(2030, 1, 2), saved.RequestDate.Date);

            // Closing the order directly removes it from the Open list, while All still shows it.
            TestDb.Exec($"UPDATE SCEquipmentMoveOrders SET Status = 'C' WHERE MoveOrderID = {mov.MoveOrderID}");
            movList = new EquipmentMoveOrderList();
            movList.Load(EquipmentMoveOrderListMode.Open, Rights.EQUIPMENT);
            Assert.Empty(movList.MoveOrders);
            movList.Load(EquipmentMoveOrderListMode.All, Rights.EQUIPMENT);
            Assert.Single(movList.MoveOrders);
        }

        [Fact]
        public void MeterReadingsAreValidatedThenPosted()
        {
            Seed(42500, 9);
            // E42501 is due, since its NextMeterReadDate is long past; E42502 is not yet due.
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID, IsMetered, NextMeterReadDate) VALUES (42501, 'E42501', 42501, 1, '2020-01-01'), (42502, 'E42502', 42501, 1, '2099-01-01')");
            // Meter 42501 last read 1000 ten days ago and allows 100 a day. Meter 42502 rolls over
            // at 100000 and last read 99900 displayed, 199900 actual. 42503 is a virtual meter,
            // and 42504 sits on the equipment that is not due.
            TestDb.Exec("INSERT INTO MTMeters (MeterID, EquipmentID, MeterType, IsVirtual, RolloverValue, MaxDailyUsage, LastDisplay, LastActual, LastReadingDate) VALUES " +
                "(42501, 42501, 'Black', 0, 0, 100, 1000, 1000, DATE_ADD(NOW(), INTERVAL -10 DAY)), (42502, 42501, 'Color', 0, 100000, 0, 99900, 199900, NOW()), " +
                "(42503, 42501, 'Total', 1, 0, 0, NULL, NULL, NULL), (42504, 42502, 'Black', 0, 0, 0, NULL, NULL, NULL)");

            EquipmentList list = new EquipmentList();
            list.LoadForMeters(EquipmentMeterListMode.All, "");
            Assert.Equal("E42501,E42502", Numbers(list));
            list = new EquipmentList();
            list.LoadForMeters(EquipmentMeterListMode.Due, "");
            // Due gives only E42501, with meters 42501 and 42502; the virtual 42503 is not offered
            // for reading.
            Assert.Equal(new[] { 42501, 42502 }, Assert.Single(list.Equipments).Meters.Select(m => m.MeterID));

            // As ValidateMeter gets them: lower than the last reading, a rollover, missing, too much usage.
            MeterReading lower = new MeterReading { MeterID = 42501, DisplayReading = 900 };
            // 900 is below the last reading of 1000, giving severity type 2, Critical, and an
            // actual of -1.
            lower.Validate();
            Assert.Equal(new[] { 2, SeverityCodes.Critical, -1 }, new[] { lower.SeverityType, lower.Severity, (int)lower.ActualReading });
            Assert.Equal(ResErrors.METER_READING_BELOW_LAST_READING, lower.Message);
            MeterReading rolled = new MeterReading { MeterID = 42502, DisplayReading = 100 };
            // The counter runs from 99900 up to the 100000 rollover and wraps to 100, a usage of
            // 100 + 100 = 200. The actual is therefore 199900 + 200 = 200100, flagged as a
            // Warning.
            rolled.Validate();
            Assert.True(rolled.IsRollover);
            Assert.Equal(new[] { 0, SeverityCodes.Warning, 200100 }, new[] { rolled.SeverityType, rolled.Severity, (int)rolled.ActualReading });
            MeterReading missing = new MeterReading { MeterID = 42501 };
            // A reading with no DisplayReading is marked missing with severity type 1.
            missing.Validate();
            Assert.True(missing.IsMissing);
            Assert.Equal(1, missing.SeverityType);
            MeterReading high = new MeterReading { MeterID = 42501, DisplayReading = 3001 };
            // 3001 is 2001 over the last reading in about ten days, above the 100 a day allowed.
            // The sanity check therefore fails, though severity stays 0 and the actual equals the
            // display.
            high.Validate();
            Assert.False(high.IsWithinSanityCheck);
            Assert.Equal(new[] { 0, 0, 3001 }, new[] { high.SeverityType, high.Severity, (int)high.ActualReading });

            // As the meter page posts them back.
            Equipment eq = list.Equipments[0];
            // With no readings entered, PostMeters returns false.
            Assert.False(eq.PostMeters());
            eq.Meters[0].DisplayReading = 1500;
            eq.Meters[1].DisplayReading = 100;
            // Black reads 1500 and color 100. The post writes one valid reading group with
            // MeterSourceID 9.
            Assert.True(eq.PostMeters());
            Results rs;
            Connection.ExecuteSQLStringWithRs("SELECT MeterSourceID, IsValid FROM MTMeterReadingGroups WHERE EquipmentID = 42501", out rs);
            Assert.Equal(new[] { 1, 9, 1 }, new[] { rs.RecordCount(), rs.NZFieldValueForceInt("MeterSourceID"), rs.NZFieldValueForceInt("IsValid") });
            Connection.ExecuteSQLStringWithRs("SELECT LastDisplay, LastActual FROM MTMeters WHERE MeterID IN (42501, 42502, 42503) ORDER BY MeterID", out rs);
            // The virtual meter takes the sum of the real ones: display 1500 + 100 = 1600, and
            // actual 1500 + 200100 = 201600.
            Assert.Equal(new[] { 1500, 1500, 100, 200100, 1600, 201600 },
                Enumerable.Range(0, 3).SelectMany(i => { rs.MoveTo(i); return new[] { (int)rs.NZFieldValueDouble("LastDisplay"), (int)rs.NZFieldValueDouble("LastActual") }; }));
            list = new EquipmentList();
            list.LoadForMeters(EquipmentMeterListMode.Due, "");
            // After the post, E42501 is no longer in the Due list.
            Assert.Empty(list.Equipments);

            eq.GetMeterHistory(42501, false);
            // The one post leaves three readings, matching the three meters, and the rollover flag
            // is kept on 42502.
            Assert.Equal(new[] { 3, 3 }, new[] { eq.MeterReadings.Count, eq.GetMeterHistoryCount(42501) });
            Assert.True(eq.MeterReadings.Single(m => m.MeterID == 42502).IsRollover);
        }

        [Fact]
        public void TheAgentLinkSignsItsContactInToEnterTheMetersDue()
        {
            Seed(42600, 1);
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID, IsMetered, NextMeterReadDate) VALUES (42601, 'E42601', 42601, 1, '2020-01-01')");
            TestDb.Exec("INSERT INTO MTMeters (MeterID, EquipmentID, MeterType) VALUES (42601, 42601, 'Black')");
            // The access code ties customer 42601 to contact 42610.
            TestDb.Exec("INSERT INTO WebMeterRequests (AccessCode, CustomerID, ContactID) VALUES ('AC-42600', 42601, 42610)");

            // The agent calls run under a new PortalRequest, and the session values checked at the
            // end come from LoadForAgentMeters.
            new PortalRequest();
            EquipmentList bad = new EquipmentList();
            // An unknown code sets ErrorMsg to ACCESS_TOKEN_IS_INVALID. A known code leaves
            // ErrorMsg empty and lists the customer's due equipment.
            bad.LoadForAgentMeters("AC-none");
            Assert.Equal(ResErrors.ACCESS_TOKEN_IS_INVALID, bad.ErrorMsg);
            EquipmentList eList = new EquipmentList();
            eList.LoadForAgentMeters("AC-42600");
            Assert.Equal("", eList.ErrorMsg);
            Assert.Equal("E42601", Numbers(eList));
            // The session then holds the request's contact and customer, with a FeatureMask of 9.
            Assert.Equal(new[] { 42610, 42601, 9 }, new[] { Session.ContactID, Session.CustomerID, Session.FeatureMask });
        }
    }
}
