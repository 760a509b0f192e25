/*
 * Exercises the transfer-order web service, WS_BCTO, on a fixture rebuilt before every test. The
 * constructor opens the connection and deletes rows left in the 32000–32999 range or by users
 * starting with to32. It then inserts three warehouses, four bins, two items stocked in the source
 * bin, one open order and one finished order. Tests pick stock out of the source with the pick
 * flag true, put it away with the flag false, and post; Stock reads the resulting quantities back
 * from ICInventory. Because the cleanup runs in the constructor, leftovers of an earlier test or
 * run are removed before each test starts.
 */
using System;
using DG.DB;
using WSObjects;
using WSObjects.WSTypes;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Public API behind the licence: transfer orders and ad-hoc transfers (WS_BCTO). Warehouses,
    /// bins, items and orders 32001…, users to32001….
    /// </summary>
    public class ToTests : IDisposable
    {
        /// <summary>
        /// One service object per test instance, shared by the helpers and the test body.
        /// </summary>
        private readonly WS_BCTO to = new WS_BCTO();

        public ToTests()
        {
            WS_Utils.CreateConnection("DGCompany");
            // Scans are found by order range or by user, so ad-hoc scans, which are made by user
            // rather than for an order, are removed too.
            string q = "(SELECT QTransferID FROM ICQTransfers WHERE TOID BETWEEN 32000 AND 32999 OR UserID LIKE 'to32%')";
            // Sources and destinations are deleted before ICQTransfers because the subquery that
            // selects them reads ICQTransfers. The NegativeInventoryWarning setting is removed so
            // that only the test that inserts it sees it.
            TestDb.Exec("DELETE FROM ICQTransferSources WHERE QTransferID IN " + q + "; DELETE FROM ICQTransferDestinations WHERE QTransferID IN " + q
                + "; DELETE FROM ICQTransfers WHERE TOID BETWEEN 32000 AND 32999 OR UserID LIKE 'to32%'; DELETE FROM CoRegValues WHERE Name = 'NegativeInventoryWarning'"
                + "; DELETE FROM ICTransferOrders WHERE TOID BETWEEN 32000 AND 32999; DELETE FROM ICTransferOrderDetails WHERE TOID BETWEEN 32000 AND 32999"
                + "; DELETE FROM ICWarehouses WHERE WarehouseID BETWEEN 32000 AND 32999; DELETE FROM ICBins WHERE BinID BETWEEN 32000 AND 32999"
                + "; DELETE FROM ICItems WHERE ItemID BETWEEN 32000 AND 32999; DELETE FROM ICInventory WHERE ItemID BETWEEN 32000 AND 32999");
            TestDb.Exec("INSERT INTO ICWarehouses (WarehouseID, Warehouse, Description) VALUES (32001, 'TO32-SRC', 'Source'), (32002, 'TO32-DST', 'Dest'), (32003, 'TO32-OTH', 'Other')");
            TestDb.Exec("INSERT INTO ICBins (BinID, Bin, WarehouseID, Description) VALUES (32001, 'TO32-S1', 32001, 'Shelf 1'), (32002, 'TO32-D1', 32002, 'Dock 1'), (32003, 'TO32-D2', 32002, 'Dock 2'), (32004, 'TO32-X1', 32003, 'Other 1')");
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item, Description) VALUES (32001, 'TO32-TONER', 'Toner'), (32002, 'TO32-DRUM', 'Drum')");
            // Stock at the start of every test: 10 toner and 4 drum in source bin S1.
            TestDb.Exec("INSERT INTO ICInventory (ItemID, WarehouseID, BinID, Quantity) VALUES (32001, 32001, 32001, 10), (32002, 32001, 32001, 4)");
            TestDb.Exec("INSERT INTO ICTransferOrders (TOID, TONumber, Date, Description) VALUES (32001, 'TO32001', '2026-01-02', 'Restock'), (32002, 'TO32002', '2026-01-03', 'Done')");
            // Order 32001 asks for 6 toner and 4 drum into D1, with nothing transferred yet. Order
            // 32002's only line is fully transferred, 2 of 2.
            TestDb.Exec("INSERT INTO ICTransferOrderDetails (TOID, ItemID, SourceWarehouseID, WarehouseID, BinID, Quantity, Transfered) VALUES "
                + "(32001, 32001, 32001, 32002, 32002, 6, 0), (32001, 32002, 32001, 32002, 32002, 4, 0), (32002, 32001, 32001, 32002, 32002, 2, 2)");
        }

        public void Dispose()
        {
            WS_Utils.CloseConnection();
        }

        private static eaCodeType C(string sCode)
        {
            return new eaCodeType { Code = sCode };
        }

        private static int Stock(int iItemID, int iBinID)
        {
            // Sums every inventory row for the item and bin.
            return Connection.GetSingleDBValueInt("SELECT SUM(Quantity) FROM ICInventory WHERE ItemID = " + iItemID + " AND BinID = " + iBinID);
        }

        /// <summary>
        /// Picks both of order 32001's lines in full from source bin S1, asserting that each scan
        /// succeeds.
        /// </summary>
        private void PickAll()
        {
            Assert.True(to.SaveTOScan(32001, 32001, 32001, "TO32-TONER", 6, "", true).Results.Value > 0);
            Assert.True(to.SaveTOScan(32001, 32001, 32001, "TO32-DRUM", 4, "", true).Results.Value > 0);
        }

        [Fact]
        public void OpenOrdersAreListedAndFoundByNumber()
        {
            TONumber[] l = to.getTONumberList().Details;
            Assert.Contains(l, t => t.TOID == 32001 && t.TONum == "TO32001");
            // The fully transferred order is not listed, and its number resolves to an invalid ID
            // with the code echoed back.
            Assert.DoesNotContain(l, t => t.TOID == 32002);
            Assert.Equal(32001, to.getTOID("TO32001").ID.Value);
            eaCodeType done = to.getTOID("TO32002");
            Assert.False(done.ID.Valid);
            Assert.Equal("TO32002", done.Code.Value);
        }

        [Fact]
        public void AnOrderIsReadWithItsOpenLines()
        {
            TOData d = to.getTOData(C("TO32001"));
            Assert.Equal(32001, d.TO.ID.Value);
            Assert.Equal("Restock", d.Description.Value);
            Assert.Equal(new DateTime(2026, 1, 2), d.TODate.Value);
            // Both open lines are read; toner's remaining is its full 6 because nothing has been
            // transferred.
            Assert.Equal(2, d.Details.Length);
            TOLineItemData l = Array.Find(d.Details, x => x.Item.Code.Value == "TO32-TONER");
            Assert.Equal(32001, l.Item.ID.Value);
            Assert.Equal(6, l.QtyRemaining.Value);
            Assert.Equal(new[] { "TO32-SRC", "TO32-DST", "TO32-D1" }, new[] { l.SrcWarehouse.Value, l.Warehouse.Value, l.Bin.Value });
        }

        [Fact]
        public void SuggestNextPickThenPutAway()
        {
            // With the pick flag, the suggestion names the source warehouse and the item's default
            // bin there.
            TOSuggestion s = to.SuggestNext(C("TO32001"), true, new Int_ex());
            Assert.Equal("Next suggested pick:\r\nQty: 6\r\nTO32-TONER - Toner\r\nSource (TO32-SRC)\r\nDefault Bin: Shelf 1 (TO32-S1)", s.Suggestion.Value);
            Assert.Equal(new[] { "TO32-TONER", "TO32-SRC", "TO32-S1" }, new[] { s.Item.Code.Value, s.Warehouse.Code.Value, s.Bin.Code.Value });
            // Before any pick, there is nothing to put away.
            Assert.Equal("There is nothing to put away for this transfer order.", to.SuggestNext(C("TO32001"), false, new Int_ex()).Suggestion.Value);
            PickAll();
            Assert.Equal("There is nothing to pick for this transfer order.", to.SuggestNext(C("TO32001"), true, new Int_ex()).Suggestion.Value);
            s = to.SuggestNext(C("TO32001"), false, new Int_ex());
            // Both lines target D1, so the put-away suggestion is a single bin for everything,
            // with AllInOneBin set.
            Assert.Equal("Put all items in Dest (TO32-DST) / TO32-D1 (Dock 1)", s.Suggestion.Value);
            Assert.True(s.AllInOneBin.Value);
            Assert.Equal(new[] { 32002, 32002 }, new[] { s.Warehouse.ID.Value, s.Bin.ID.Value });
            // Moving the drum line to D2 ends the single bin, so the suggestion goes item by item
            // again.
            TestDb.Exec("UPDATE ICTransferOrderDetails SET BinID = 32003 WHERE TOID = 32001 AND ItemID = 32002");
            s = to.SuggestNext(C("TO32001"), false, new Int_ex());
            Assert.Equal("Next suggested put away:\r\nQty: 6\r\nTO32-TONER - Toner\r\nDest (TO32-DST) / Dock 1 (TO32-D1)", s.Suggestion.Value);
            Assert.False(s.AllInOneBin.Value);
        }

        [Fact]
        public void APickIsScannedSeenAmongTheScannedItemsAndCleared()
        {
            // With the pick flag, the source warehouse and bin are resolved for the order.
            WarehouseAndBin wb = to.getWarehouseIDAndBinID(C("TO32-SRC"), C("TO32-S1"), new eaCodeType { ID = 32001 }, true);
            Assert.Equal(new[] { 32001, 32001 }, new[] { wb.Warehouse.ID.Value, wb.Bin.ID.Value });
            // 4 of 6 picked: no go-back and 6 − 4 = 2 left.
            TOScanResults r = to.SaveTOScan(32001, wb.Warehouse.ID, wb.Bin.ID, "TO32-TONER", 4, "", true);
            Assert.Equal(0, r.GoBack.Value);
            Assert.Equal("2 left to pick for item TO32-TONER.", r.DoNext.Value);
            TOScannedItems si = to.getTOScannedItems(C("TO32001"), C("TO32-TONER"), true);
            Assert.Equal(new[] { 6, 4 }, new[] { si.TotalOrdered.Value, si.TotalScanned.Value });
            Assert.Equal("Toner", si.ItemDescription.Value);
            // A successful scan's Results value is the ICQTransferID of the saved scan, which
            // ClearTOScan takes.
            Assert.Equal(r.Results.Value, si.Details[0].ICQTransferID.Value);
            Assert.Equal(new[] { "TO32-SRC", "TO32-S1" }, new[] { si.Details[0].Warehouse.Code.Value, si.Details[0].Bin.Code.Value });
            Assert.Equal("Scan cleared.", to.ClearTOScan(r.Results, true).Value);
            // After clearing, the order line is still listed, but with 0 scanned and no scan ID.
            si = to.getTOScannedItems(C("TO32001"), C("TO32-TONER"), true);
            Assert.Equal(0, si.TotalScanned.Value);
            Assert.Equal(0, si.Details[0].ICQTransferID.Value);
        }

        [Fact]
        public void PostingTheOrderMovesTheStock()
        {
            PickAll();
            WarehouseAndBin wb = to.getWarehouseIDAndBinID(C("TO32-DST"), C("TO32-D1"), new eaCodeType { ID = 32001 }, false);
            Assert.Equal(32002, wb.Bin.ID.Value);
            // Putting both items away in D1 completes the order's put-away, and the last scan sets
            // GoBack.
            to.SaveTOScan(32001, wb.Warehouse.ID, wb.Bin.ID, "TO32-TONER", 6, "", false);
            TOScanResults r = to.SaveTOScan(32001, wb.Warehouse.ID, wb.Bin.ID, "TO32-DRUM", 4, "", false);
            Assert.Equal(1, r.GoBack.Value);
            Assert.Equal("Item TO32-DRUM is put away.", r.DoNext.Value);
            // Posting returns an empty string on success.
            Assert.Equal("", to.PostTransferOrder(32001, "to32001").Value);
            // Toner: S1 has 10 − 6 = 4 and D1 has 6. Drum: S1 has 4 − 4 = 0 and D1 has 4.
            Assert.Equal(new[] { 4, 6, 0, 4 }, new[] { Stock(32001, 32001), Stock(32001, 32002), Stock(32002, 32001), Stock(32002, 32002) });
            // Once posted, the order leaves the open list; Details may be null when nothing is
            // open, hence the fallback.
            Assert.DoesNotContain(to.getTONumberList().Details ?? new TONumber[0], t => t.TOID == 32001);
        }

        [Fact]
        public void PutAllPickedAwayFillsTheBinThenTheOrderPosts()
        {
            PickAll();
            // Everything picked and not yet put away goes to the given warehouse and bin D2,
            // although the order lines name D1.
            to.PutAllPickedAway(32001, 32002, 32003);
            TOScannedItems si = to.getTOScannedItems(C("TO32001"), C("TO32-DRUM"), false);
            Assert.Equal(4, si.TotalScanned.Value);
            Assert.Equal("TO32-D2", si.Details[0].Bin.Code.Value);
            Assert.Equal("", to.PostTransferOrder(32001, "to32001").Value);
            // So D2 receives all 6 toner and all 4 drum.
            Assert.Equal(new[] { 6, 4 }, new[] { Stock(32001, 32003), Stock(32002, 32003) });
        }

        [Fact]
        public void PutAllPickedAwayPutsTheRestOfAPartlyPutAwayItemAndNoMore()
        {
            PickAll();
            // 2 toner into D1 and 1 into D2 leave 3 of the 6 picked toner still to put away.
            to.SaveTOScan(32001, 32002, 32002, "TO32-TONER", 2, "", false);
            to.SaveTOScan(32001, 32002, 32003, "TO32-TONER", 1, "", false);
            // PutAllPickedAway adds only those 3, bringing toner to 6 and not 9.
            to.PutAllPickedAway(32001, 32002, 32003);
            Assert.Equal(6, to.getTOScannedItems(C("TO32001"), C("TO32-TONER"), false).TotalScanned.Value);
            Assert.Equal("", to.PostTransferOrder(32001, "to32001").Value);
            // The test expects the remaining 3 toner in D1 (2 + 3 = 5), D2 keeping its 1 toner,
            // and all 4 drum in the D2 passed in.
            Assert.Equal(new[] { 4, 5, 1, 4 }, new[] { Stock(32001, 32001), Stock(32001, 32002), Stock(32001, 32003), Stock(32002, 32003) });
        }

        [Fact]
        public void AnAdHocPickAndPutAwayAreScannedListedClearedAndPosted()
        {
            // Ad-hoc scans belong to a user rather than an order, and each returns the new scan's
            // ID.
            int pick = to.SaveAdHocTransferScan("to32001", 32001, 32001, "TO32-TONER", 3, "", true);
            int put = to.SaveAdHocTransferScan("to32001", 32002, 32003, "TO32-TONER", 3, "", false);
            TOAdHocScannedItems l = to.getAdHocScannedItems("to32001");
            Assert.Equal(new[] { pick, 3, put, 3 }, new[] { l.Picked[0].ICQTransferID.Value, l.Picked[0].QtyScanned.Value, l.Putaway[0].ICQTransferID.Value, l.Putaway[0].QtyScanned.Value });
            Assert.Equal(new[] { "TO32-TONER", "TO32-S1", "TO32-D2" }, new[] { l.Picked[0].Item.Code.Value, l.Picked[0].Bin.Code.Value, l.Putaway[0].Bin.Code.Value });
            // Clearing all of the user's scans leaves the picked list null.
            to.ClearAllAdHocScans("to32001");
            Assert.Null(to.getAdHocScannedItems("to32001").Picked);
            to.SaveAdHocTransferScan("to32001", 32001, 32001, "TO32-TONER", 3, "", true);
            to.SaveAdHocTransferScan("to32001", 32002, 32003, "TO32-TONER", 3, "", false);
            String_ex res = new String_ex();
            // Posting the re-made pick and put-away returns a positive value and moves 3 toner: S1
            // ends at 10 − 3 = 7 and D2 at 3. No scans remain afterwards.
            Assert.True(to.PostAdHocTransfer("to32001", "Move to dock", ref res).Value > 0);
            Assert.Equal(new[] { 7, 3 }, new[] { Stock(32001, 32001), Stock(32001, 32003) });
            Assert.Null(to.getAdHocScannedItems("to32001").Picked);
        }

        [Fact]
        public void PostingNeedsScansEveryPickPutAwayAndStockWhenNegativeStockIsRefused()
        {
            // Posting checks, in this order, that something was scanned, that everything picked
            // was put away, and then stock.
            Assert.Equal("Nothing has been scanned for this transfer order", to.PostTransferOrder(32001, "to32001").Value);
            to.SaveTOScan(32001, 32001, 32001, "TO32-TONER", 6, "", true);
            Assert.Equal("Not all items picked up have been put away", to.PostTransferOrder(32001, "to32001").Value);
            to.SaveTOScan(32001, 32002, 32002, "TO32-TONER", 6, "", false);
            // Source stock drops to 5 against a pick of 6, and the negative inventory setting is
            // inserted with the value the test expects to refuse the post.
            TestDb.Exec("UPDATE ICInventory SET Quantity = 5 WHERE ItemID = 32001 AND BinID = 32001; INSERT INTO CoRegValues (Name, Value) VALUES ('NegativeInventoryWarning', '2')");
            Assert.Equal("Posting this transfer order would cause negative inventory, which e-automate is set to not allow.", to.PostTransferOrder(32001, "to32001").Value);
            // With the setting changed, the same post succeeds and leaves S1 at 5 − 6 = −1.
            TestDb.Exec("UPDATE CoRegValues SET Value = '1' WHERE Name = 'NegativeInventoryWarning'");
            Assert.Equal("", to.PostTransferOrder(32001, "to32001").Value);
            Assert.Equal(-1, Stock(32001, 32001));
        }

        [Fact]
        public void ScansOfABinInAnotherWarehouseAnItemOffTheOrderOrTooManyAreRefused()
        {
            // A bin in another warehouse is not valid for the source warehouse.
            Assert.False(to.getWarehouseIDAndBinID(C("TO32-SRC"), C("TO32-X1"), new eaCodeType { ID = 32001 }, true).Bin.ID.Valid);
            // For put-away, D2 with the destination warehouse is expected to give an invalid
            // warehouse ID.
            Assert.False(to.getWarehouseIDAndBinID(C("TO32-DST"), C("TO32-D2"), new eaCodeType { ID = 32001 }, false).Warehouse.ID.Valid);
            // An ad-hoc pick from a bin outside the warehouse returns −2; a put-away by a user who
            // picked nothing returns −3.
            Assert.Equal(-2, to.SaveAdHocTransferScan("to32002", 32001, 32004, "TO32-TONER", 1, "", true).Value);
            Assert.Equal(-3, to.SaveAdHocTransferScan("to32002", 32002, 32002, "TO32-TONER", 1, "", false).Value);
            // Picking 7 of 6 is refused with −3, and the message gives the 6 remaining; an item
            // not on the order gives −1.
            TOScanResults r = to.SaveTOScan(32001, 32001, 32001, "TO32-TONER", 7, "", true);
            Assert.Equal(-3, r.Results.Value);
            Assert.Equal("Only 6 left to pick for item TO32-TONER.", r.DoNext.Value);
            Assert.Equal(-1, to.SaveTOScan(32001, 32001, 32001, "TO32-NONE", 1, "", true).Results.Value);
        }
    }
}
