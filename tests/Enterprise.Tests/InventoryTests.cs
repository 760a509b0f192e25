/*
 * Exercises the web-service item layer against the test database: the culture-formatted time
 * stamp, physical inventory summaries and count posting, and resolving items by number or by
 * manufacturer's number. The constructor opens the service's company connection for each test and
 * seeds the shared branch, warehouse, bins, unit, two items and adjustment code once per run.
 * AddList, Count and Counted build lists, build count requests and read back what was stored. Each
 * test uses its own list IDs, and results are narrowed to those IDs, so other rows in the database
 * do not change the assertions.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using DG.DB;
using WSObjects;
using WSObjects.WSTypes;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Public API: the time stamp, physical inventory (open lists, counts) and item resolution.
    /// Branch, warehouse, bins, unit, items, vendors and lists 33000….
    /// </summary>
    public class InventoryTests : IDisposable
    {
        /// <summary>
        /// The flag is static, so the seed rows are written once for the whole run even though
        /// xUnit builds a new instance for every test.
        /// </summary>
        private static bool bSeeded;

        public InventoryTests()
        {
            WS_Utils.CreateConnection("DGCompany");
            if (bSeeded)
                return;
            bSeeded = true;
            // Item 33000 is a plain item and 33001 is serialized, both in unit EA. Bins A1 and A2
            // lie in warehouse W33000.
            TestDb.Exec("INSERT INTO GLBranches (BranchID, Branch, BranchName) VALUES (33000, 'B33000', 'North');"
                + "INSERT INTO ICWarehouses (WarehouseID, Warehouse, BranchID) VALUES (33000, 'W33000', 33000);"
                + "INSERT INTO ICBins (BinID, Bin, WarehouseID) VALUES (33000, 'A1', 33000), (33001, 'A2', 33000);"
                + "INSERT INTO ICUnits (ID, TextID) VALUES (33000, 'EA');"
                + "INSERT INTO ICItems (ItemID, Item, Description, Serialized, UMID) VALUES (33000, 'INV33000', 'Toner', 0, 33000), (33001, 'INV33001', 'Printer', 1, 33000);"
                + "INSERT INTO ICAdjustmentCodes (AdjustmentCodeID, AdjustmentCode) VALUES (33000, 'COUNT')");
        }

        public void Dispose()
        {
            WS_Utils.CloseConnection();
        }

        /// <summary>
        /// List PI{iID} of branch 33000; each line is "ItemID, WarehouseID, BinID, 'SerialNumber'".
        /// </summary>
        private static void AddList(int iID, int iStatusID, params string[] lines)
        {
            // Every list belongs to branch 33000 and adjustment code 33000, and iStatusID is
            // written as given. In these tests, status 1 lists are the open ones.
            TestDb.Exec("INSERT INTO ICPhysicalInventoryLists (PhysicalInventoryListID, PhysicalInventoryNo, Description, BranchID, StatusID, AdjustmentCodeID, CreateDate) VALUES ("
                + iID + ", 'PI" + iID + "', 'Count " + iID + "', 33000, " + iStatusID + ", 33000, '2026-03-04 05:06:07')");
            foreach (string l in lines)
                TestDb.Exec("INSERT INTO ICPhysicalInventoryListDetails (PhysicalInventoryListID, ItemID, WarehouseID, BinID, SerialNumber) VALUES (" + iID + ", " + l + ")");
        }

        private static PhysicalInventoryCount Count(int iList, string sItem, string sBin, decimal dCount, params string[] serials)
        {
            // bSerialized is true exactly when serial numbers are passed.
            return new PhysicalInventoryCount { PhysicalInventoryList = "PI" + iList, Item = sItem, Warehouse = "W33000", Bin = sBin, Count = dCount, bSerialized = serials.Length > 0, SerialNums = serials };
        }

        /// <summary>
        /// The list's lines as "ItemID/BinID/Serial=Counted User".
        /// </summary>
        private static string Counted(int iList)
        {
            // Lines are ordered by item, then serial. An uncounted line shows "-" and an empty
            // user, as in "33000/33000/=- ".
            return Connection.GetSingleDBValueString("SELECT GROUP_CONCAT(CONCAT(ItemID, '/', BinID, '/', SerialNumber, '=', IFNULL(CAST(QuantityCounted AS INT), '-'), ' ', IFNULL(CountedBy, '')) "
                + "ORDER BY ItemID, SerialNumber) FROM ICPhysicalInventoryListDetails WHERE PhysicalInventoryListID = " + iList);
        }

        private static string Found(string sSearch)
        {
            // Each match is shown as ID, code, description and preferred manufacturer's number,
            // and matches are joined by "; ". With no match the result is "".
            return string.Join("; ", new WS_Utils().ResolveItem(sSearch, 0, 0).Select(d => d.Item.ID + " " + (string)d.Item.Code + " " + d.Description + " " + d.PrefMfgNumber));
        }

        [Fact]
        public void TheTimeStampIsTheTimeInTheCulturesFormatAndReadsBack()
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            // CurrentCulture is set per thread, so it is switched to en-US only for this test and
            // restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                DateTime t = new DateTime(2026, 3, 4, 15, 6, 7);
                Assert.Equal("3/4/2026 3:06:07 PM", WS_Utils.StampFromTime(t));
                Assert.Equal(t, WS_Utils.TimeFromStamp(WS_Utils.StampFromTime(t)));
                // An empty stamp reads back as this fixed floor date instead of failing.
                Assert.Equal(new DateTime(1753, 1, 1), WS_Utils.TimeFromStamp(""));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = ci;
            }
        }

        [Fact]
        public void TheOpenSummaryGivesOpenListsWithTheirLinesAndLeavesOutListsWithoutLines()
        {
            AddList(33000, 1, "33000, 33000, 33000, ''", "33001, 33000, 33001, 'SN1'");
            AddList(33001, 2, "33000, 33000, 33000, ''");
            AddList(33002, 1);
            string[] mine = { "PI33000", "PI33001", "PI33002" };
            PhysicalInventorySummary[] open = new WS_Item().getPhysicalInventorySummary(PhysicalInventorySummaryFilter.OPEN_TAGS_ONLY);
            // PI33001 is not open and PI33002 has no lines, so PI33000 is the only one of this
            // test's lists that remains.
            Assert.Equal(new[] { "PI33000" }, open.Select(s => s.PhysicalInventoryNo).Intersect(mine));
            PhysicalInventorySummary pi = open.First(s => s.PhysicalInventoryNo == "PI33000");
            Assert.Equal("Count 33000 COUNT " + new DateTime(2026, 3, 4, 5, 6, 7), pi.PhysicalInventoryDescription + " " + pi.Adjustment + " " + pi.CreateDate);
            // The plain line has an empty serial number, hence the double space.
            Assert.Equal(new[] { "W33000 A1 INV33000 False  EA", "W33000 A2 INV33001 True SN1 EA" },
                pi.Details.Select(d => string.Join(" ", d.Warehouse, d.Bin, d.Item, d.Serialized, d.SerialNumber, d.Unit)));
            // Any other filter gives the lists of every status.
            Assert.Equal(new[] { "PI33000", "PI33001" }, new WS_Item().getPhysicalInventorySummary(PhysicalInventorySummaryFilter.All).Select(s => s.PhysicalInventoryNo).Intersect(mine));
        }

        [Fact]
        public void CountsArePostedForAPlainItemAndPerSerialNumberForASerializedOne()
        {
            AddList(33003, 1, "33000, 33000, 33000, ''", "33001, 33000, 33001, 'SN1'");
            // The plain count of 7 lands on its single line. The serialized count names SN1 and
            // SN2, and each is recorded as 1 on a line of its own. All lines carry the user passed
            // in.
            new WS_Item().setPhysicalInventoryCounts("pat", new[] { Count(33003, "INV33000", "A1", 7), Count(33003, "INV33001", "A2", 5, "SN1", "SN2") });
            Assert.Equal("33000/33000/=7 pat,33001/33001/SN1=1 pat,33001/33001/SN2=1 pat", Counted(33003));
        }

        [Fact]
        public void AFailingCountUndoesTheWholeCallAndAListNotOpenTakesNoCounts()
        {
            AddList(33004, 1, "33000, 33000, 33000, ''");
            AddList(33005, 2, "33000, 33000, 33000, ''");
            // The unknown item comes second, yet the first count is not kept either, so PI33004's
            // line stays uncounted.
            Assert.StartsWith("Item NOPE33 not found.", Assert.ThrowsAny<Exception>(() => new WS_Item().setPhysicalInventoryCounts("pat",
                new[] { Count(33004, "INV33000", "A1", 7), Count(33004, "NOPE33", "A1", 1) })).Message);
            Assert.Equal("33000/33000/=- ", Counted(33004));
            // A list with status 2 refuses counts with this message, and its line stays uncounted.
            Assert.StartsWith("Physical inventory list PI33005 is not open.", Assert.ThrowsAny<Exception>(() => new WS_Item().setPhysicalInventoryCounts("pat",
                new[] { Count(33005, "INV33000", "A1", 7) })).Message);
            Assert.Equal("33000/33000/=- ", Counted(33005));
        }

        [Fact]
        public void AnItemIsResolvedByItsNumberAndByAManufacturersNumber()
        {
            TestDb.Exec("INSERT INTO ICItemVendors (ItemID, VendorID, MfgNumber, Preferred) VALUES (33000, 33000, 'MFG33000', 1), (33000, 33001, 'OTH33000', 0)");
            TestDb.Exec("INSERT INTO ICItemVendorMfgNumbers (ItemID, MfgNumber) VALUES (33001, 'ALT33001')");
            // Both the preferred and the other vendor's manufacturer's number resolve to item
            // 33000, which shows its preferred number, MFG33000.
            Assert.Equal("33000 INV33000 Toner MFG33000", Found("INV33000"));
            Assert.Equal("33000 INV33000 Toner MFG33000", Found("OTH33000"));
            // A number from ICItemVendorMfgNumbers finds item 33001, which has no preferred vendor
            // number, hence the trailing space.
            Assert.Equal("33001 INV33001 Printer ", Found("ALT33001"));
            // An item code that is no item number falls back on the manufacturer's numbers.
            eaCodeType item = new eaCodeType { Code = "ALT33001" };
            // ensureItemID rewrites item in place, filling in the ID and replacing the
            // manufacturer's code with the item number.
            WS_Utils.ensureItemID(ref item);
            Assert.Equal("33001 INV33001", item.ID + " " + (string)item.Code);
        }

        [Fact]
        public void AnUnknownNumberResolvesToNoItem()
        {
            Assert.Equal("", Found("NOPE33000"));
            eaCodeType item = new eaCodeType { Code = "NOPE33000" };
            // For an unknown code, ResolveItem returns no matches and ensureItemID throws with the
            // code in its message.
            Assert.Equal("Item not identified.  Invalid Code (NOPE33000) specified.", Assert.ThrowsAny<Exception>(() => WS_Utils.ensureItemID(ref item)).Message);
        }
    }
}
