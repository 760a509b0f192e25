/*
 * Exercises WS_BCPO's purchase order lookup and receiving calls against POs seeded with fixed IDs
 * in the 30000 range. xUnit builds a new PoTests for every test, so the constructor opens the
 * DGCompany connection and resets user po30000's rights before each one, and Dispose closes the
 * connection after it. Each test seeds a PO with AddPO, gets a WS_BCPO through Api, and then
 * scans, clears or posts. It reads the outcome back through getPOData or direct SQL.
 */
using System;
using System.Linq;
using DG.DB;
using WSObjects;
using WSTypes = WSObjects.WSTypes;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Public API behind the licence: PO lookup and PO receiving (scans, clearing, posting), as the
    /// web methods call them after Authorize. Vendors, items, POs and lines 30000….
    /// </summary>
    public class PoTests : IDisposable
    {
        /// <summary>
        /// The credentials Api passes to CheckRights; the user name matches the CoUserRights rows
        /// the constructor writes.
        /// </summary>
        private static readonly AuthInfo _auth = new AuthInfo { User = "po30000", Password = "x", CompanyID = "DGCompany", Version = "8.1.0.0" };

        public PoTests()
        {
            WS_Utils.CreateConnection("DGCompany");
            // Deleting first keeps a rerun against the same database from adding a second set of
            // rights rows for po30000.
            TestDb.Exec("DELETE FROM CoUserRights WHERE UserID = 'po30000'");
            TestDb.Exec("INSERT INTO CoUserRights (UserID, SecuredObjectID, Rights) VALUES ('po30000', 'POOrders', 5), ('po30000', 'POReceipts', 5)");
        }

        public void Dispose()
        {
            WS_Utils.CloseConnection();
        }

        /// <summary>
        /// Open PO n of vendor n (branch n): line n+1 of 5 of plain item n+1, line n+2 of 2 of
        /// serialized item n+2, both into warehouse n, bin n.
        /// </summary>
        private static WSTypes.eaCodeType AddPO(int n)
        {
            // Item n+1 has Serialized 0 and item n+2 Serialized 1, and a serialized item's scan
            // must carry a serial number.
            TestDb.Exec($"INSERT INTO APVendors (VendorID, VendorNumber, VendorName) VALUES ({n}, 'V{n}', 'Vendor {n}')");
            TestDb.Exec($"INSERT INTO ICItems (ItemID, Item, Description, Serialized) VALUES ({n + 1}, 'I{n + 1}', 'Toner {n}', 0), ({n + 2}, 'I{n + 2}', 'Printer {n}', 1)");
            TestDb.Exec($"INSERT INTO POOrders (POID, PONumber, VendorID, BranchID, [Date], Description) VALUES ({n}, 'PO{n}', {n}, {n}, '2026-03-04', 'Stock {n}')");
            TestDb.Exec($"INSERT INTO POOrderDetails (DetailID, POID, ItemID, Description, Quantity, WarehouseID, BinID) VALUES "
                + $"({n + 1}, {n}, {n + 1}, 'Toner line', 5, {n}, {n}), ({n + 2}, {n}, {n + 2}, 'Printer line', 2, {n}, {n})");
            // Callers find the PO by this code, PO followed by n, not by its ID.
            return new WSTypes.eaCodeType { Code = "PO" + n };
        }

        private static WSTypes.eaCodeType Item(int iItemID)
        {
            return new WSTypes.eaCodeType { Code = "I" + iItemID };
        }

        /// <summary>
        /// The web method's rights check (and the PO's lock check for receiving), then its WS_BCPO.
        /// </summary>
        private static WS_BCPO Api(string sSecuredObjectID, int iPOID)
        {
            // Rights are checked for Edit on the named secured object with _auth, relying on the
            // rows the constructor granted for both objects.
            WS_Utils.CheckRights(sSecuredObjectID, WS_Utils.CO_RIGHTS_ENUM.Edit, _auth);
            // Only receiving calls run the lock check, and the assertion stops the test when the
            // PO's iLocked comes back nonzero.
            LockInfo li = new LockInfo(2, iPOID, "DGCompany");
            if (sSecuredObjectID == "POReceipts")
                new WS_Utils().CheckLock(ref li);
            Assert.Equal(0, li.iLocked);
            return new WS_BCPO();
        }

        private static int Val(string sql)
        {
            return Connection.GetSingleDBValueInt(sql);
        }

        private static int Scanned(int iPOID, int iItemID)
        {
            // Reads the scanned count from the given item's line in getPOData; Single throws if
            // the item is not listed, for example once its line is fully received.
            POLineItemData d = Api("POOrders", iPOID).getPOData(new WSTypes.eaCodeType { Code = "PO" + iPOID }).Details.Single(l => l.Item.ID == iItemID);
            return d.QtyScanned;
        }

        [Fact]
        public void PONumberListFindsTheOpenPOsOfAVendorAndItem()
        {
            AddPO(30100);
            AddPO(30110);
            // StatusID 2 keeps PO 30110 out of the list, so the partial names Vendor 301 and
            // Toner, which match both POs, find only PO30100.
            TestDb.Exec("UPDATE POOrders SET StatusID = 2 WHERE POID = 30110");
            PONumberList l = Api("POOrders", 0).getPONumberList("Vendor 301", "Toner");
            Assert.Equal(new[] { "PO30100" }, l.Details.Select(p => p.PONum));
            Assert.Equal(30100, l.Details[0].POID);
            // Item I30112 is on PO 30110 and vendor V30100 is not, so nothing matches and Details
            // comes back null rather than empty.
            Assert.Null(Api("POOrders", 0).getPONumberList("V30100", "I30112").Details);
        }

        [Fact]
        public void PODataListsTheItemsLeftToReceiveAndTheirLines()
        {
            WSTypes.eaCodeType po = AddPO(30200);
            TestDb.Exec("UPDATE POOrderDetails SET Received = 1 WHERE DetailID = 30201");
            TestDb.Exec("UPDATE POOrderDetails SET Received = 2 WHERE DetailID = 30202");
            POData d = Api("POOrders", 30200).getPOData(po);
            Assert.Equal(30200, (int)d.PO.ID);
            Assert.Equal(("PO30200", "Stock 30200", "Vendor 30200", new DateTime(2026, 3, 4)), ((string)d.PO.Code, (string)d.Description, d.VendorName, d.PODate.Value));
            POLineItemData li = Assert.Single(d.Details);
            Assert.Equal((30201, "I30201", 4, 0), ((int)li.Item.ID, (string)li.Item.Code, (int)li.QtyRemaining, (int)li.QtyScanned));

            // an underscore in a number is no wildcard
            TestDb.Exec("INSERT INTO POOrders (POID, PONumber, VendorID, BranchID, [Date]) VALUES (30210, 'PO-30220', 30200, 30200, '2026-03-04'), (30220, 'PO_30220', 30200, 30200, '2026-03-04')");
            TestDb.Exec("INSERT INTO POOrderDetails (DetailID, POID, ItemID, Quantity, WarehouseID, BinID) VALUES (30221, 30220, 30201, 1, 30200, 30200)");
            // PO-30220 and PO_30220 differ only at the dash and the underscore, and PO-30220 is
            // inserted first, so an underscore wildcard could return it; the exact PO 30220 must
            // come back.
            Assert.Equal(30220, (int)Api("POOrders", 30220).getPOData(new WSTypes.eaCodeType { Code = "PO_30220" }).PO.ID);

            // getPOItemDetails narrows to one item's lines, each with its own description and the
            // 4 left to receive.
            POLineItemsDataDetailed dd = Api("POOrders", 30200).getPOItemDetails(po, Item(30201));
            Assert.Equal("I30201", dd.Item);
            POLineItemDataDetailed line = Assert.Single(dd.Details);
            Assert.Equal((30201, "Toner line", 4), (line.LineItemNumber, line.Description, (int)line.QtyRemaining));
        }

        [Fact]
        public void AScanShowsOnThePOUntilItIsCleared()
        {
            WSTypes.eaCodeType po = AddPO(30300);
            // A plain item scanned with no serial number answers iMsg 1 with an empty message and
            // echoes the scan with the item's description and quantity.
            POReceiptStatus s = Api("POReceipts", 30300).SavePOReceiptDetail(po, Item(30301), 3, "");
            Assert.Equal((1, ""), (s.iMsg, s.sMsg));
            POReceiptItemDups i = Assert.Single(s.Items);
            Assert.Equal((30301, "I30301", "Toner 30300", 3), ((int)i.Item.ID, (string)i.Item.Code, (string)i.Description, (int)i.Quantity));
            Assert.Equal(3, Scanned(30300, 30301));

            // Clearing by item ID drops the scan, so getPOData reports 0 scanned again.
            Api("POReceipts", 30300).ClearPOReceiptDetail(po, 30301);
            Assert.Equal(0, Scanned(30300, 30301));
        }

        [Fact]
        public void PostingReceivesTheScansIntoStockUnderTheNextReceiptNumber()
        {
            WSTypes.eaCodeType po = AddPO(30400);
            // Receipt 99 belongs to another PO, 30499, yet the posted receipt is numbered 100, so
            // numbering runs across POs.
            TestDb.Exec("INSERT INTO POReceipts (ReceiptNumber, POID, DocumentTypeID, TranTypeID, [Date], DatePeriod, Period) VALUES ('99', 30499, 2, 2, '2026-01-01', 202601, 202601)");
            // 2 are already stocked in the line's warehouse and bin, so the 3 posted toners make 5
            // there.
            TestDb.Exec("INSERT INTO ICInventory (ItemID, WarehouseID, BinID, Quantity) VALUES (30401, 30400, 30400, 2)");
            Api("POReceipts", 30400).SavePOReceiptDetail(po, Item(30401), 3, "");
            // The serialized printer is scanned with its serial number and a quantity of 1.
            Api("POReceipts", 30400).SavePOReceiptDetail(po, Item(30402), 1, "SN30400");
            // An empty Value from PostPO means the post went through; refusals come back as
            // message text, as the tests below show.
            Assert.Equal("", Api("POReceipts", 30400).PostPO(30400, "po30000").Value);

            Assert.Equal((3, 1), (Val("SELECT Received FROM POOrderDetails WHERE DetailID = 30401"), Val("SELECT Received FROM POOrderDetails WHERE DetailID = 30402")));
            Assert.Equal("100", Connection.GetSingleDBValueString("SELECT ReceiptNumber FROM POReceipts WHERE POID = 30400 AND VendorID = 30400 AND BranchID = 30400 AND CreatorID = 'po30000'"));
            Assert.Equal(2, Val("SELECT COUNT(*) FROM POReceiptDetails d INNER JOIN POReceipts r ON d.ReceiptID = r.ReceiptID WHERE r.POID = 30400 AND d.BinID = 30400"));
            // Toner lands in the bin's row with no serial, 2 + 3 = 5, while the printer gets a row
            // of its own for SN30400.
            Assert.Equal(5, Val("SELECT SUM(Quantity) FROM ICInventory WHERE ItemID = 30401 AND WarehouseID = 30400 AND BinID = 30400 AND SerialNumber IS NULL"));
            Assert.Equal(1, Val("SELECT Quantity FROM ICInventory WHERE ItemID = 30402 AND SerialNumber = 'SN30400'"));
            // 4 is the 3 toners and 1 printer posted; the 2 inserted straight into ICInventory are
            // not counted in OnHandQty.
            Assert.Equal(4, Val("SELECT SUM(OnHandQty) FROM ICItems WHERE ItemID IN (30401, 30402)"));
            // No POQReceiptDetails rows remain for the PO once its scans are posted.
            Assert.Equal(0, Val("SELECT COUNT(*) FROM POQReceiptDetails WHERE POID = 30400"));

            // the rest of the toner: stock in the same bin, the next number
            Api("POReceipts", 30400).SavePOReceiptDetail(po, Item(30401), 2, "");
            // The other 2 toners, posted again, raise Received to 5 and the bin to 5 + 2 = 7,
            // under receipt number 101.
            Assert.Equal("", Api("POReceipts", 30400).PostPO(30400, "po30000").Value);
            Assert.Equal((5, 7), (Val("SELECT Received FROM POOrderDetails WHERE DetailID = 30401"), Val("SELECT Quantity FROM ICInventory WHERE ItemID = 30401")));
            Assert.Equal(101, Val("SELECT MAX(CAST(ReceiptNumber AS INT)) FROM POReceipts WHERE POID = 30400"));
        }

        [Fact]
        public void ASerializedItemIsScannedOneSerialNumberAtATime()
        {
            WSTypes.eaCodeType po = AddPO(30500);
            WS_BCPO bc = Api("POReceipts", 30500);
            // A serialized item scanned with an empty serial number is refused with -3.
            Assert.Equal(-3, bc.SavePOReceiptDetail(po, Item(30502), 1, "").iMsg);
            // Quantity 2 with a serial number is stored as one unit, as the returned item's
            // quantity of 1 shows.
            POReceiptStatus s = bc.SavePOReceiptDetail(po, Item(30502), 2, "SN30500");
            Assert.Equal((1, 1, "SN30500"), (s.iMsg, (int)s.Items[0].Quantity, (string)s.Items[0].SerialNumber));
            // The same serial number a second time is refused with -4 and leaves the scan count at
            // 1.
            s = bc.SavePOReceiptDetail(po, Item(30502), 1, "SN30500");
            Assert.Equal((-4, "Serial number SN30500 has already been scanned."), (s.iMsg, s.sMsg));
            Assert.Equal(1, Scanned(30500, 30502));
        }

        [Fact]
        public void MoreThanRemainsIsRefusedWhenScannedAndWhenPosted()
        {
            WSTypes.eaCodeType po = AddPO(30600);
            WS_BCPO bc = Api("POReceipts", 30600);
            // Scanning 6 against a line with 5 left is refused with -2, and nothing is recorded.
            POReceiptStatus s = bc.SavePOReceiptDetail(po, Item(30601), 6, "");
            Assert.Equal((-2, "Only 5 remain to be received."), (s.iMsg, s.sMsg));
            Assert.Equal(0, Scanned(30600, 30601));

            // received meanwhile in the desktop program
            bc.SavePOReceiptDetail(po, Item(30601), 5, "");
            // Received is raised to 3 behind the scans, so the 5 scanned are more than the 2 now
            // left.
            TestDb.Exec("UPDATE POOrderDetails SET Received = 3 WHERE DetailID = 30601");
            Assert.Equal("More of item I30601 was scanned than remains to be received on the purchase order.\r\n", bc.PostPO(30600, "po30000").Value);
            // The refused post changes nothing: Received stays 3 and no receipt row is written.
            Assert.Equal((3, 0), (Val("SELECT Received FROM POOrderDetails WHERE DetailID = 30601"), Val("SELECT COUNT(*) FROM POReceipts WHERE POID = 30600")));
        }

        [Fact]
        public void PostingWithNoScansIsRefused()
        {
            AddPO(30700);
            // With nothing scanned, PostPO returns the message with a trailing CRLF and writes no
            // receipt.
            Assert.Equal("Nothing has been scanned to receive.\r\n", Api("POReceipts", 30700).PostPO(30700, "po30000").Value);
            Assert.Equal(0, Val("SELECT COUNT(*) FROM POReceipts WHERE POID = 30700"));
        }

        [Fact]
        public void AKitIsReceivedInTheWholeKitsItsScannedComponentsMake()
        {
            WSTypes.eaCodeType po = AddPO(30800);
            // Item 30803 with MfgType SK becomes the parent line of both components, ordered 2;
            // toner is raised to 4, so each kit takes 4 / 2 = 2 toners and 2 / 2 = 1 printer.
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item, MfgType) VALUES (30803, 'I30803', 'SK')");
            TestDb.Exec("INSERT INTO POOrderDetails (DetailID, POID, ItemID, Quantity, WarehouseID, BinID) VALUES (30803, 30800, 30803, 2, 30800, 30800)");
            TestDb.Exec("UPDATE POOrderDetails SET ParentDetailID = 30803, Quantity = 4 WHERE DetailID = 30801");
            TestDb.Exec("UPDATE POOrderDetails SET ParentDetailID = 30803 WHERE DetailID = 30802");
            // The kit line is left out of the PO's scannable lines, and scanning the kit itself
            // returns -1.
            Assert.DoesNotContain(Api("POOrders", 30800).getPOData(po).Details, l => l.Item.ID == 30803);
            WS_BCPO bc = Api("POReceipts", 30800);
            Assert.Equal(-1, bc.SavePOReceiptDetail(po, Item(30803), 1, "").iMsg);
            // 4 toners make 2 whole kits but 1 printer makes only 1, so posting receives 1 kit on
            // the parent line.
            bc.SavePOReceiptDetail(po, Item(30801), 4, "");
            bc.SavePOReceiptDetail(po, Item(30802), 1, "SN30800");
            Assert.Equal("", bc.PostPO(30800, "po30000").Value);
            Assert.Equal(1, Val("SELECT Received FROM POOrderDetails WHERE DetailID = 30803"));
        }
    }
}
