/*
 * Exercises the sales-order shipping web service against the database. Order seeds one open order
 * with three lines, plus a closed order, in a block of ten IDs; Scan records a shipping scan
 * through WS_BCSO.SaveSOScan. xUnit builds a new class instance for each test, so the constructor
 * opens the service connection before every test and Dispose closes it afterwards. Each test uses
 * its own ten-ID block, so one test's scans never change another's counts.
 */
using System;
using System.Linq;
using WSObjects;
using WSObjects.WSTypes;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Public API, sales order shipping: order lookup, picking suggestions and shipping scans
    /// (WS_BCSO behind the licence). IDs 31000…31999, ten to an order.
    /// </summary>
    public class SoTests : IDisposable
    {
        public SoTests()
        {
            WS_Utils.CreateConnection("DGCompany");
        }

        public void Dispose()
        {
            WS_Utils.CloseConnection();
        }

        /// <summary>
        /// Order n of customer n (and closed order n+1): item SOI{n} 10 ordered, 1 canceled, 3
        /// shipped, 2 back-ordered (4 left) from bin B2; SOJ{n} 5 from bin B1; kit SOK{n} from B1.
        /// </summary>
        private static eaCodeType Order(int n)
        {
            // The customer name holds an apostrophe, doubled for the SQL literal, so the name
            // lookup is tested with a quote in it.
            TestDb.Exec($"INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName) VALUES ({n}, 'C{n}', 'O''Neil {n}')");
            TestDb.Exec($"INSERT INTO ICWarehouses (WarehouseID, Warehouse) VALUES ({n}, 'W{n}')");
            TestDb.Exec($"INSERT INTO ICBins (BinID, Bin, WarehouseID) VALUES ({n + 1}, 'B1', {n}), ({n + 2}, 'B2', {n})");
            // SOK is the only item with MfgType SK. The tests expect it left out of order data and
            // refused by scans, even though the order has a line for it.
            TestDb.Exec($"INSERT INTO ICItems (ItemID, Item, Description, MfgType) VALUES ({n}, 'SOI{n}', 'Toner', 'P'), ({n + 1}, 'SOJ{n}', 'Drum', 'P'), ({n + 2}, 'SOK{n}', 'Kit', 'SK')");
            // Order n+1 has a different StatusID, and the tests expect list and ID lookups to
            // leave it out.
            TestDb.Exec($"INSERT INTO SOOrders (SOID, SONumber, CustomerID, StatusID, Description, Date) VALUES ({n}, 'SO{n}', {n}, 1, 'Order {n}', '2026-01-05'), ({n + 1}, 'SO{n + 1}', {n}, 3, 'Closed', '2026-01-01')");
            // For SOI the remaining quantity is 10 ordered − 1 canceled − 3 shipped − 2
            // back-ordered = 4, which is what order data and suggestions report.
            TestDb.Exec($"INSERT INTO SOOrderDetails (DetailID, SOID, ItemID, Quantity, Canceled, Shipped, BackOrdered) VALUES ({n}, {n}, {n}, 10, 1, 3, 2), ({n + 1}, {n}, {n + 1}, 5, 0, 0, 0), ({n + 2}, {n}, {n + 2}, 1, 0, 0, 0)");
            // SOI is binned in B2 (n+2); SOJ and SOK are in B1 (n+1).
            TestDb.Exec($"INSERT INTO SOOrderDetailBins (SOID, DetailID, WarehouseID, BinID, Quantity, Canceled, Shipped) VALUES ({n}, {n}, {n}, {n + 2}, 10, 1, 3), ({n}, {n + 1}, {n}, {n + 1}, 5, 0, 0), ({n}, {n + 2}, {n}, {n + 1}, 1, 0, 0)");
            // Returns the order with only its ID set, which the service calls take as the order
            // key.
            return new eaCodeType { ID = n };
        }

        private static SOScanResults Scan(int n, string sItem, int iQty, int iBin)
        {
            // n is passed both as the order and as the warehouse, which Order creates with the
            // same ID. The result carries an outcome code, a go-back flag and the next
            // instruction.
            return new WS_BCSO().SaveSOScan(new eaCodeType { ID = n }, n, iBin, sItem, iQty, "");
        }

        [Fact]
        public void OrderListAndIDLookupLeaveClosedOrdersOut()
        {
            Order(31000);
            WS_BCSO so = new WS_BCSO();
            // The list is searched by customer name or number; a search with no match gives null
            // Details, not an empty array.
            Assert.Equal(new[] { "SO31000" }, so.getSONumberList("O'Neil 31000").Details.Select(d => d.SONum));
            Assert.Equal(31000, so.getSONumberList("C31000").Details.Single().SOID);
            Assert.Null(so.getSONumberList("nobody31000").Details);
            Assert.Equal(31000, so.getSOID("SO31000").ID.Value);
            // A closed order's number resolves to an invalid ID, while its code is echoed back.
            eaCodeType closed = so.getSOID("SO31001");
            Assert.False(closed.ID.Valid);
            Assert.Equal("SO31001", closed.Code.Value);
        }

        [Fact]
        public void OrderDataListsWhatRemainsByBinWithoutKits()
        {
            Order(31010);
            SOData d = new WS_BCSO().getSOData(new eaCodeType { Code = "SO31010" });
            Assert.Equal(31010, d.SO.ID.Value);
            Assert.Equal("SO31010", d.SO.Code.Value);
            Assert.Equal("O'Neil 31010", d.CustomerName);
            Assert.Equal(new DateTime(2026, 1, 5), d.SODate.Value);
            // Remaining lines come per bin, B1 then B2, with SOJ at 5 and SOI at 4; the kit line
            // is not listed.
            Assert.Equal(new[] { "B1 SOJ31010 5", "B2 SOI31010 4" }, d.Details.Select(l => l.Bin.Value + " " + l.Item.Code.Value + " " + l.QtyRemaining.Value));
        }

        [Fact]
        public void WarehouseAndBinResolveToTheirIDsAndAnUnknownBinIsMarkedInvalid()
        {
            Order(31020);
            WS_BCSO so = new WS_BCSO();
            WarehouseAndBin wb = so.getWarehouseIDAndBinID(new eaCodeType { Code = "W31020" }, new eaCodeType { Code = "B2" });
            Assert.Equal(31020, wb.Warehouse.ID.Value);
            // B2 of warehouse 31020 is bin 31022.
            Assert.Equal(31022, wb.Bin.ID.Value);
            // An unknown bin still resolves the warehouse but marks both the bin's code and ID
            // invalid; an unknown warehouse marks the warehouse code invalid.
            wb = so.getWarehouseIDAndBinID(new eaCodeType { Code = "W31020" }, new eaCodeType { Code = "B9" });
            Assert.Equal(31020, wb.Warehouse.ID.Value);
            Assert.False(wb.Bin.Code.Valid);
            Assert.False(wb.Bin.ID.Valid);
            Assert.False(so.getWarehouseIDAndBinID(new eaCodeType { Code = "W31029" }, new eaCodeType { Code = "B1" }).Warehouse.Code.Valid);
        }

        [Fact]
        public void SuggestionsNameTheNextPickAndTheNextItemOfABin()
        {
            eaCodeType id = Order(31030);
            WS_BCSO so = new WS_BCSO();
            // The first suggestion is SOJ in B1.
            Assert.Equal("Pick 5 of SOJ31030 from warehouse W31030, bin B1.", so.SuggestNext(id).Value);
            // Asking about bin 31032 (B2) names SOI with its 4 remaining.
            SOSuggestedItem s = so.SuggestNextItem(id, new eaCodeType { ID = 31030 }, new eaCodeType { ID = 31032 });
            Assert.Equal("SOI31030 4", s.Item.Value + " " + s.Quantity.Value);
            // After 2 of SOJ are scanned in B1, that bin's next item is SOJ with 5 − 2 = 3 left.
            Scan(31030, "SOJ31030", 2, 31031);
            s = so.SuggestNextItem(id, new eaCodeType { ID = 31030 }, new eaCodeType { ID = 31031 });
            Assert.Equal("SOJ31030 3", s.Item.Value + " " + s.Quantity.Value);
            // A bin with nothing on the order gives an empty item and quantity 0.
            s = so.SuggestNextItem(id, new eaCodeType { ID = 31030 }, new eaCodeType { ID = 31039 });
            Assert.Equal(" 0", s.Item.Value + " " + s.Quantity.Value);
        }

        [Fact]
        public void ASavedScanIsCountedAndSuggestsTheNextPickUntilTheOrderIsDone()
        {
            eaCodeType id = Order(31040);
            // Scanning all 5 of SOJ succeeds (1) with no go-back (0), and the suggestion moves on
            // to SOI's 4 in B2.
            SOScanResults r = Scan(31040, "SOJ31040", 5, 31041);
            Assert.Equal("1 0 Pick 4 of SOI31040 from warehouse W31040, bin B2.", r.Results.Value + " " + r.GoBack.Value + " " + r.DoNext.Value);
            r = Scan(31040, "SOI31040", 4, 31042);
            Assert.Equal("1 All items on this order have been scanned.", r.Results.Value + " " + r.DoNext.Value);
            WS_BCSO so = new WS_BCSO();
            // Scanned quantities appear on the order data in the same bin order as the lines.
            Assert.Equal(new[] { 5, 4 }, so.getSOData(id).Details.Select(l => l.ScannedQty.Value));
            SOLineItemsDetailData d = so.getSOLineItemsDetailData(id, new eaCodeType { Code = "SOJ31040" });
            Assert.Equal("SOJ31040 Drum 5 5", d.sItem + " " + d.sDescription + " " + d.Qty + " " + d.Scanned);
            Assert.Equal("W31040 B1 5", string.Join(" ", d.Details.Select(x => x.Warehouse.Value + " " + x.Bin.Value + " " + x.QtyScanned.Value)));
        }

        [Fact]
        public void AScanOfAnItemNotOnTheOrderOrBeyondWhatRemainsIsRefused()
        {
            eaCodeType id = Order(31050);
            Scan(31050, "SOI31050", 3, 31052);
            // With 3 of SOI's 4 already scanned, 2 more is refused with −2 and a go-back, since 4
            // − 3 = 1 remains.
            SOScanResults r = Scan(31050, "SOI31050", 2, 31052);
            Assert.Equal("-2 1 Only 1 of SOI31050 left to scan.", r.Results.Value + " " + r.GoBack.Value + " " + r.DoNext.Value);
            // The kit line counts as not on the order and is refused with −1.
            r = Scan(31050, "SOK31050", 1, 31051);
            Assert.Equal("-1 1 Item SOK31050 is not on this order.", r.Results.Value + " " + r.GoBack.Value + " " + r.DoNext.Value);
            // Refused scans are not counted, so SOI still shows the first 3.
            Assert.Equal(3, new WS_BCSO().getSOLineItemsDetailData(id, new eaCodeType { ID = 31050 }).Scanned);
        }

        [Fact]
        public void AClearedScanIsNoLongerCounted()
        {
            eaCodeType id = Order(31060);
            Scan(31060, "SOJ31060", 2, 31061);
            WS_BCSO so = new WS_BCSO();
            // Item 31061 is SOJ; its single detail row carries the SOQID that ClearSOScan takes.
            SOLineItemsDetailData d = so.getSOLineItemsDetailData(id, new eaCodeType { ID = 31061 });
            so.ClearSOScan(d.Details.Single().SOQID);
            d = so.getSOLineItemsDetailData(id, new eaCodeType { ID = 31061 });
            // After clearing, Details is null, while the ordered 5 and scanned 0 are still
            // reported.
            Assert.Null(d.Details);
            Assert.Equal("5 0", d.Qty + " " + d.Scanned);
        }
    }
}
