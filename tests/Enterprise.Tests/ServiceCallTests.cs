/*
 * Checks the customer portal's service-call features against a real database. Each test seeds its
 * own block of rows with TestDb.Exec and logs a contact in through Seed. It then drives the stored
 * procedures, the ServiceController filter strings and the ServiceCall model the way the portal
 * pages do. Page and Numbers are the shared read path: Page runs either the paging or the search
 * procedure for the logged-in customer, and Numbers flattens the rows into a comma-separated list
 * of call numbers, so one assertion checks both which calls came back and their order. Seed must
 * run before Page or any model call, because those read the customer, contact and master mode from
 * Session, which Seed's login sets up.
 */
using System;
using System.Linq;
using DaltaVik.CustomerUI.Controllers;
using DaltaVik.CustomerUI.Models;
using DG.DB;
using einfo;
using Xunit;
using Rights = Globals.Environment.Constants.enmRightsFeatures;
using Session = Globals.Environment.Session;

namespace Enterprise.Tests
{
    /// <summary>
    /// Portal service calls (P16) behind the licence: the SQL ServiceController's lists send and the
    /// ServiceCall model. Each test owns the IDs b .. b+99 (b from 43000 up): customer b+1, contact b+10.
    /// </summary>
    public class ServiceCallTests
    {
        /// <summary>
        /// Builds the fixture every test relies on. Customer b+1 is the master of branch b+2 and
        /// b+3 is unrelated. Equipment b+1 belongs to b+1, stands at location b+2 and is the copier
        /// item. Customer b+1 carries a blanket PO and requires PO numbers, which the add-call test
        /// reads back.
        /// </summary>
        private static void Seed(int b)
        {
            // Made before any row is written, so the test starts in a fresh PortalRequest, the
            // same step the first test later takes to stand for another visitor.
            new PortalRequest();
            TestDb.Exec($"INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, Address, City, BlanketPO, RequirePONum) VALUES ({b + 1}, 'K{b + 1}', 'Calls {b + 1}', '5 Elm Street', 'Dayton', 'BPO-{b}', 1), " +
                $"({b + 2}, 'K{b + 2}', 'Branch {b + 2}', '8 Ash Road', 'Xenia', NULL, 0), ({b + 3}, 'K{b + 3}', 'Other {b + 3}', NULL, NULL, NULL, 0)");
            // Linking b+2 to b+1 as its master lets master-mode lists include the branch's calls.
            TestDb.Exec($"UPDATE ARCustomers SET MasterCustomerID = {b + 1} WHERE CustomerID = {b + 2}");
            TestDb.Exec($"INSERT INTO WebARCustomerFeatures (CustomerID, Features) VALUES ({b + 1}, 511)");
            TestDb.Exec($"INSERT INTO CMContacts (ContactID, FirstName, LastName, Email, Phone1, Active) VALUES ({b + 10}, 'Sam', 'Tech', 's{b + 10}@calls.test', '555-0100', 1)");
            TestDb.Exec($"INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES ({b + 1}, {b + 10}, 35)");
            TestDb.Exec($"INSERT INTO ICItems (ItemID, Item, Description) VALUES ({b + 1}, 'MX-{b + 1}', 'Copier'), ({b + 2}, 'TN-{b + 2}', 'Toner')");
            // The equipment belongs to b+1 but stands at location b+2, so calls raised against it
            // show the branch's name and address as their customer name and address.
            TestDb.Exec($"INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, SerialNumber, CustomerID, LocationID, ItemID) VALUES ({b + 1}, 'E{b + 1}', 'SN-{b + 1}', {b + 1}, {b + 2}, {b + 1})");
            // Comes after the rows it refers to exist; Page and the models take Session.CustomerID
            // and Session.ContactID from this login, which is why every test calls Seed first.
            Contact.CreateLoginSession(b + 10, b + 1);
        }

        // As ServiceCalls sends a mode's page (and ServiceCallSearch its search).
        private static Results Page(string sStatusFilter, int iPage = 1, int iPageSize = 10, string sSearch = null)
        {
            // A null search picks the paging procedure, which takes an empty string in the search
            // position plus page and page size. Any search text picks the unpaged search
            // procedure, which takes no page arguments.
            SQLString sql = new SQLString(sSearch == null ? "EXEC Web_CustomerServiceDetail_Paging [@CustomerID], [@IsMasterMode], [@StatusFilter], '',[@CurPage], [@PageSize]"
                : "EXEC Web_CustomerServiceDetail [@CustomerID], [@IsMasterMode], [@StatusFilter], [@SearchText]");
            // Both statements run for the logged-in customer and its master mode, so changing
            // location or mode before calling Page changes which customers' calls come back.
            sql.addInt("@CustomerID", Session.CustomerID);
            sql.addBool("@IsMasterMode", Session.IsMasterMode);
            // The status filter is passed as a ready-made list of quoted codes such as
            // 'P','S','D', the same form ServiceController.SetFilterString returns.
            sql.addString("@StatusFilter", sStatusFilter);
            // All parameters are bound whichever statement was chosen; each statement text names
            // only its own placeholders.
            sql.addInt("@CurPage", iPage);
            sql.addInt("@PageSize", iPageSize);
            // The search text is wrapped in quotes and percent signs before binding, so "jam" is
            // sent as '%jam%'.
            sql.addString("@SearchText", string.Format("'%{0}%'", sSearch));
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            return rs;
        }

        private static string Numbers(Results rs)
        {
            // Moves to each row by index and joins the CallNumber values in the order the
            // procedure returned them; an empty result gives an empty string.
            return string.Join(",", Enumerable.Range(0, rs.RecordCount()).Select(i => { rs.MoveTo(i); return rs.NZFieldValueString("CallNumber"); }));
        }

        [Fact]
        public void CallListsFollowTheModeTheStatusesShownAndTheMaster()
        {
            Seed(43000);
            string[] statuses = { "P", "S", "D", "H", "C", "CMP", "OKB", "I", "X" };
            // Nine calls of customer 43001, one per status code, are opened a day apart in array
            // order, so C43001 is the oldest and C43009 the newest. One extra P call goes to the
            // branch 43002 and one to the unrelated 43003.
            TestDb.Exec("INSERT INTO SCServiceCalls (CallID, CallNumber, CustomerID, Status, CallOpenDate) VALUES " +
                string.Join(", ", statuses.Select((s, i) => $"({43001 + i}, 'C{43001 + i}', 43001, '{s}', DATE_ADD('2030-01-01', INTERVAL {i} DAY))")) +
                ", (43010, 'C43010', 43002, 'P', NOW()), (43011, 'C43011', 43003, 'P', NOW())");

            // Each single-status page holds just that status's call. The branch's and the
            // unrelated customer's P calls stay out while the session is not in master mode.
            Assert.Equal("C43001", Numbers(Page("'P'")));
            Assert.Equal("C43002", Numbers(Page("'S'")));
            Assert.Equal("C43003", Numbers(Page("'D'")));
            Assert.Equal("C43004", Numbers(Page("'H'")));
            Assert.Equal("C43008", Numbers(Page("'I'")));
            // Called directly because the filter sits inside a SQL string literal, where each
            // quote is doubled; the filter holds C, CMP and OKB.
            Connection.ExecuteSQLStringWithRs("EXEC Web_CustomerServiceDetail_Paging 43001, 0, '''C'',''CMP'',''OKB''', '',1, 10", out Results rs);
            // Newest first: OKB was opened seventh (C43007), CMP sixth (C43006), C fifth (C43005).
            Assert.Equal("C43007,C43006,C43005", Numbers(rs));

            // The history as ServiceController.SetFilterString builds it: with no SC_Calls*Show option, and
            // with them all; past the history right (which the licence refuses) only when checked before.
            ServiceController service = new ServiceController();
            service.SetNormalState();
            // With no show options set, the history filter admits only the P, S and D calls,
            // listed newest first.
            Assert.Equal("C43003,C43002,C43001", Numbers(Page(service.SetFilterString(true))));
            // Turning on all three options changes every filter string built after this point.
            Array.ForEach(new[] { "SC_CallsOnHoldShow", "SC_CallsClearedShow", "SC_CallsInvoicedShow" }, o => Globals.Configuration.SetOption(o, "1", false));
            // With the options on, the filter without history gains only H.
            Assert.Equal("'P','S','D','H'", service.SetFilterString(false));
            // SetCanceledState returns the full list including X and also changes the controller's
            // state, so SetNormalState is needed before the history filter is checked again.
            Assert.Equal("'P','S','D','H','X','CMP','C','OKB','I'", service.SetCanceledState(true, true));
            service.SetNormalState();
            // Page 2 of size 3 runs over the eight calls that are not X, newest first. Page 1 is
            // C43008, C43007, C43006, so page 2 is C43005, C43004, C43003.
            rs = Page(service.SetFilterString(true), 2, 3);
            Assert.Equal("C43005,C43004,C43003", Numbers(rs));
            // The paging procedure returns a second table whose TotalCount counts every matching
            // call, 8 here, not only the 3 on the page.
            Assert.Equal("8", rs._InternalRs.Tables[1].Rows[0]["TotalCount"].ToString());

            // Switching the session to master mode for customer 43001 brings in the branch's call
            // C43010, but still not C43011 of the unrelated customer.
            Customer.ChangeLocation(43001, true);
            Assert.Equal("C43001,C43010", Numbers(Page("'P'")));

            // Another visitor's lists are not shown what this user's mix shows.
            service.SetCanceledState(true, true);
            // A new PortalRequest stands for the next visitor. A controller built after it must
            // not inherit the canceled state set on the old one, so its history filter has no X.
            new PortalRequest();
            Assert.DoesNotContain("'X'", new ServiceController().SetFilterString(true));
        }

        [Fact]
        public void TheSearchMatchesTheCallsNumbersAndTextsWithTheirColumns()
        {
            Seed(43100);
            TestDb.Exec("INSERT INTO SCCallTypes (CallTypeID, CallType) VALUES (43101, 'Repair')");
            // C43101 carries every joined column: location, equipment, call type, caller details
            // and PO. C43102 has no equipment, an item of its own and a caller with no phone or
            // email. C43103 repeats the description but has status X.
            TestDb.Exec("INSERT INTO SCServiceCalls (CallID, CallNumber, CustomerID, LocationID, EquipmentID, ItemID, Status, CallTypeID, CallOpenDate, Description, " +
                "CallerName, CallerPhone, CallerEmail, PONumber, ShowEstDate, CallEstDate) VALUES " +
                "(43101, 'C43101', 43101, 43102, 43101, NULL, 'P', 43101, '2030-01-02', 'Paper jam', 'Pat Lee', '555-0101', 'pat@calls.test', 'PO-7', 1, '2030-01-05'), " +
                "(43102, 'C43102', 43101, NULL, NULL, 43102, 'S', NULL, '2030-01-01', 'Toner low', 'Pat Lee', NULL, NULL, NULL, 0, '2030-01-05'), " +
                "(43103, 'C43103', 43101, NULL, NULL, NULL, 'X', NULL, '2030-01-03', 'Paper jam', NULL, NULL, NULL, NULL, 0, NULL)");

            // C43103 has the same description, but its X status keeps it out of a P, S, D search.
            Results rs = Page("'P','S','D'", sSearch: "jam");
            Assert.Equal("C43101", Numbers(rs));
            // Caller joins name, phone and email with " -- ", and Model is the equipment's item
            // code. CustomerName and Address come from location 43102, not from the ordering
            // customer.
            Assert.Equal(new[] { "E43101", "MX-43101", "SN-43101", "Repair", "Pat Lee -- 555-0101 -- pat@calls.test", "PO-7", "Branch 43102", "8 Ash Road", "1" },
                new[] { "EquipmentNumber", "Model", "SerialNumber", "CallType", "Caller", "PONumber", "CustomerName", "Address", "ShowEstDate" }.Select(rs.NZFieldValueString));
            Assert.Equal(new DateTime(2030, 1, 5), rs.NZFieldValueDateTime("CallEstDate"));
            // "43" matches both call numbers; C43101 comes first because it was opened a day after
            // C43102.
            Assert.Equal("C43101,C43102", Numbers(Page("'P','S','D'", sSearch: "43")));
            Assert.Equal("C43101", Numbers(Page("'P','S','D'", sSearch: "PO-7")));
            // "TN-" matches only through the call's own item TN-43102. With no equipment Model is
            // null, with no phone or email Caller is the bare name, and with no location
            // CustomerName falls back to the ordering customer.
            rs = Page("'P','S','D'", sSearch: "TN-");
            Assert.Equal(new object[] { "C43102", 43102, "Pat Lee", true, "Calls 43101" },
                new object[] { rs.NZFieldValueString("CallNumber"), rs.NZFieldValueInt("ItemID"), rs.NZFieldValueString("Caller"), rs.FieldValueIsNull("Model"), rs.NZFieldValueString("CustomerName") });
            // Adding X to the filter lets C43103 in, ahead of C43101 because it is the newer call.
            Assert.Equal("C43103,C43101", Numbers(Page("'P','S','D','X'", sSearch: "jam")));
        }

        [Fact]
        public void OneCallIsViewedWithItsDetailAndItsMessagesAreThenRead()
        {
            Seed(43200);
            // A second contact that is not linked to the customer, so messages addressed to it
            // must not reach the logged-in contact.
            TestDb.Exec("INSERT INTO CMContacts (ContactID, FirstName, Email) VALUES (43211, 'Kim', 'kim@calls.test')");
            // Call 43201 belongs to the logged-in customer and has status D; 43202 belongs to the
            // unrelated customer b+3.
            TestDb.Exec("INSERT INTO SCServiceCalls (CallID, CallNumber, CustomerID, LocationID, EquipmentID, Status, CallOpenDate, Description, CallerName, Remarks, ShowEstDate, CallEstDate) VALUES " +
                "(43201, 'C43201', 43201, 43202, 43201, 'D', '2030-01-02', 'Paper jam', 'Pat Lee', 'Lobby', 1, '2030-01-05'), (43202, 'C43202', 43203, NULL, NULL, 'D', NOW(), '', NULL, NULL, 0, NULL)");
            TestDb.Exec("INSERT INTO SCProblemCodes (ProblemCodeID, ProblemCode, Description) VALUES (43201, 'JAM', 'Paper jam'), (43202, 'NOISE', 'Noise')");
            TestDb.Exec("INSERT INTO SCServiceCallProblems (CallID, ProblemCodeID) VALUES (43201, 43201), (43201, 43202)");
            TestDb.Exec("INSERT INTO SCRepairCodes (RepairCodeID, RepairCode, Description) VALUES (43201, 'ROLL', 'Rollers replaced')");
            TestDb.Exec("INSERT INTO SCServiceCallRepairs (CallID, RepairCodeID) VALUES (43201, 43201)");
            TestDb.Exec("INSERT INTO SCServiceCallLabor (CallID, ArrivalDate, Technician, Activity) VALUES (43201, '2030-01-03 09:00', 'Lou', 'Repair')");
            TestDb.Exec("INSERT INTO SCServiceCallMaterials (CallID, ItemID, Quantity) VALUES (43201, 43202, 2)");
            // Four messages on call 43201: one addressed to no contact, one to the logged-in
            // contact with an attachment, one to the other contact, and one to the logged-in
            // contact that is already read.
            TestDb.Exec("INSERT INTO WebNotifications (NotificationID, CallID, ContactID, Message, Attachment, Created, ReadDate) VALUES " +
                "(43201, 43201, NULL, 'On our way', NULL, '2030-01-03', NULL), (43202, 43201, 43210, 'Fixed', 'report.pdf', '2030-01-04', NULL), " +
                "(43203, 43201, 43211, 'For Kim', NULL, '2030-01-04', NULL), (43204, 43201, 43210, 'Old', NULL, '2030-01-01', '2030-01-02')");

            ServiceCall c = new ServiceCall();
            // Access needs the customer to match and the call's status to be in the given list.
            // 43201 passes with D in the list and fails with P alone; 43202 fails on the customer.
            Assert.True(c.CanAccessServiceCall(43201, "'P','S','D'"));
            Assert.False(c.CanAccessServiceCall(43201, "'P'"));
            Assert.False(c.CanAccessServiceCall(43202, "'P','S','D'"));

            // As the service call list shows each call's unread messages, without reading them.
            ServiceCall line = new ServiceCall();
            // Only the two unread messages meant for everyone or for this contact are loaded. The
            // other contact's message and the one already read are not, and nothing is marked read
            // here.
            line.CallNotes.LoadUnreadForCall(43201, false, Rights.SERVICE);
            Globals.Configuration.SetOption("NotificationMaxAttachSize", "2048", false);
            // GetMaxAttachSize returns the NotificationMaxAttachSize option set just above.
            Assert.Equal(new[] { 2, 2048 }, new[] { line.CallNotes.Notifications.Count, line.CallNotes.GetMaxAttachSize() });

            // Load with true fills the detail and, as the later assertions show, marks the shown
            // messages read.
            c.Load(43201, true);
            Assert.Equal(new[] { "C43201", "D", "Paper jam", "Pat Lee", "Lobby", "E43201", "MX-43201", "Copier", "SN-43201", "Branch 43202", "8 Ash Road" },
                new[] { c.CallNumber, c.Status, c.Description, c.Caller, c.Remarks, c.EquipmentNumber, c.EquipmentModel, c.EquipmentDescription, c.EquipmentSerialNumber, c.CustomerName, c.Address });
            Assert.Equal(new[] { 43201, 43202 }, new[] { c.EquipmentID, c.LocationID });
            Assert.Equal(new DateTime(2030, 1, 5), c.EstimatedDate);
            // Problems and repairs give their code descriptions, labor joins technician and
            // activity, and materials join item code, quantity and item description, e.g.
            // "TN-43202 2 Toner".
            Assert.Equal(new[] { "Paper jam", "Noise", "Rollers replaced", "Lou Repair", "TN-43202 2 Toner" }, c.Problems.Select(p => p.Description)
                .Concat(c.Repairs.Select(r => r.Description)).Concat(c.Labor.Select(l => l.Technician + " " + l.Activity))
                .Concat(c.Materials.Select(m => $"{m.Item} {m.Quantity} {m.Description}")));
            // The detail shows the same two messages as the unread list; Trim drops the trailing
            // space when there is no attachment.
            Assert.Equal(new[] { "On our way", "Fixed report.pdf" }, c.CallNotes.Notifications.Select(n => (n.Message + " " + n.Attachment).Trim()));

            ServiceCall again = new ServiceCall();
            // A second load finds nothing unread, and only the other contact's message is still
            // unread in the table, so the first load marked exactly the two it showed.
            again.Load(43201, true);
            Assert.Empty(again.CallNotes.Notifications);
            Assert.Equal(1, Connection.GetSingleDBValueNZInt("COUNT(*)", "WebNotifications", "CallID = 43201 AND ReadDate IS NULL"));
            // One message is made unread again and the session's Features are then replaced. The
            // unread list now comes back empty, so it also depends on those features.
            TestDb.Exec("UPDATE WebNotifications SET ReadDate = NULL WHERE NotificationID = 43201");
            DBSession.Set("Features", "1");
            line = new ServiceCall();
            line.CallNotes.LoadUnreadForCall(43201, false, Rights.SERVICE);
            Assert.Empty(line.CallNotes.Notifications);
        }

        [Fact]
        public void ACallAddedForAPieceOfEquipmentIsReadBackEditedAndInItsServiceHistory()
        {
            Seed(43300);

            // As ServiceCallAdd (GET) fills the page, then the page posts it back.
            ServiceCall c = new ServiceCall();
            // LoadContact fills caller, phone and email from the logged-in contact.
            c.LoadContact();
            // The blanket PO and the PO requirement come from customer b+1's row as Seed wrote it.
            c.PONumber = Sales.GetBlanketPO();
            c.RequirePONum = Sales.GetRequirePONum();
            c.CallerContactID = Session.ContactID;
            Equipment e = new Equipment();
            // Loads the equipment for its ID and location name; the call's remarks take that name,
            // as the add page does.
            e.Load(43301, -100);
            c.EquipmentID = e.EquipmentID;
            c.Remarks = e.LocationName;
            c.UserField1Label = "Floor";
            c.UserField1Value = "3";
            Assert.Equal(new[] { "Sam Tech", "555-0100", "s43310@calls.test", "BPO-43300" }, new[] { c.Caller, c.Phone, c.Email, c.PONumber });
            Assert.True(c.RequirePONum);
            c.Description = "Paper jam";
            // Saving a new call assigns its ID. The call number is that ID as text, the status
            // starts as P, the customer name is the equipment location's, and the open date is
            // today.
            c.Save(false);
            Assert.True(c.CallID > 0);
            Assert.Equal(new[] { c.CallID.ToString(), "P", "Branch 43302", "E43301" }, new[] { c.CallNumber, c.Status, c.CustomerName, c.EquipmentNumber });
            Assert.Equal(DateTime.Today, c.OpenDate.Date);

            // The new call shows in the customer's P list, with the caller joined from the contact
            // and the user field's label and value saved.
            Results rs = Page("'P'");
            Assert.Equal(new[] { c.CallNumber, "Sam Tech -- 555-0100 -- s43310@calls.test", "Paper jam", "Floor", "3", "43310" },
                new[] { "CallNumber", "Caller", "Description", "UserField1Label", "UserField1Value", "CallerContactID" }.Select(rs.NZFieldValueString));

            // As ServiceCallEdit loads it and ServiceCallAdd (POST) saves it again.
            ServiceCall edit = new ServiceCall();
            // The call is still status P, so the edit check passes.
            Assert.True(edit.CanAccessServiceCall(c.CallID, "'P'"));
            edit.Load(c.CallID, false);
            edit.Description = "Paper jam, tray 2";
            edit.PONumber = "PO-9";
            // Saving an existing call updates it in place, and the caller set at creation stays.
            edit.Save(false);
            Assert.Equal(new[] { "Paper jam, tray 2", "PO-9", "Sam Tech" }, new[] { edit.Description, edit.PONumber, edit.Caller });

            // Once scheduled it is no longer edited.
            TestDb.Exec($"UPDATE SCServiceCalls SET Status = 'S' WHERE CallID = {c.CallID}");
            // Once the status is S, the P-only access check fails and Save leaves the stored
            // description alone; afterwards the object shows the stored text again.
            Assert.False(edit.CanAccessServiceCall(c.CallID, "'P'"));
            edit.Description = "Changed";
            edit.Save(false);
            Assert.Equal("Paper jam, tray 2", edit.Description);

            // ServiceHistory(Count) of the equipment.
            e.GetServiceHistory(43301, false);
            Assert.Equal(new[] { c.CallNumber, "S" }, new[] { e.ServiceHistory.Single().CallNumber, e.ServiceHistory[0].Status });
            Assert.Equal(1, e.GetServiceHistoryCount(43301));
        }
    }
}
