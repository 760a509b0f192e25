/*
 * Integration tests for the portal's sales features, run against a test database. Each test first
 * calls Seed, which inserts customers and a contact and signs that contact in. The SalesOrder,
 * SalesOrderBillTo, ItemList and Sales calls then act for that signed-in customer, so Seed must
 * run before them. The tests then either run stored procedures directly through Rows and Column,
 * or go through the domain classes and controllers, and check the rows or properties that come
 * back. Ids in the 41000-41799 range keep each test's rows apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using DaltaVik.CustomerUI.Controllers;
using DaltaVik.CustomerUI.Domain;
using DaltaVik.CustomerUI.Models;
using DG.DB;
using DG.EA.BL;
using einfo;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Portal sales (P9-P11) behind the licence: the SQL the Sales models send (their lists check the
    /// licence first) and the order classes. Each test owns b .. b+99 (b from 41000 up): the signed-in
    /// customer b+1 and its contact b+10, another customer b+2.
    /// </summary>
    public class SalesTests
    {
        /// <summary>
        /// Sets up the data for offset b: two customers, one contact linked to customer b+1, a
        /// password for that contact, and a login that must succeed. Every test calls it first.
        /// </summary>
        private static void Seed(int b)
        {
            // The new instance is thrown away, so this call is made only for the constructor's
            // side effects. It runs before the first database write.
            new PortalRequest();
            // Only b+1 has an address, the blanket PO 'BPO{b}' and RequirePONum 1. Later asserts
            // depend on these values: added.PONumber is "BPO41100", Sales.GetBlanketPO() returns
            // "BPO41300", and ShipToAddress is "1 Main Street".
            TestDb.Exec($"INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, Address, City, BlanketPO, RequirePONum) VALUES ({b + 1}, 'C{b + 1}', 'Sales {b + 1}', '1 Main Street', 'Dayton', 'BPO{b}', 1), ({b + 2}, 'C{b + 2}', 'Other {b + 2}', NULL, NULL, NULL, 0)");
            TestDb.Exec($"INSERT INTO CMContacts (ContactID, Email, Active) VALUES ({b + 10}, 'c{b + 10}@sales.test', 1)");
            TestDb.Exec($"INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES ({b + 1}, {b + 10}, 511)");
            // The old password is empty. The call must succeed, or the Login on the next line has
            // no password to match.
            Assert.True(Contact.ChangePassword(b + 10, "", "Str0ng!Passw0rd", true, out string sError));
            // A Login result of Active leaves this contact signed in. The later calls that need no
            // customer id rely on that.
            Assert.Equal(Contact.LoginResult.Active, Contact.Login($"c{b + 10}@sales.test", "Str0ng!Passw0rd"));
        }

        /// <summary>
        /// Returns the time n days before now, in a format SQL accepts. For example, Days(1) falls
        /// inside a 30-day window and Days(40) falls outside it.
        /// </summary>
        private static string Days(int n) => DateTime.Now.AddDays(-n).ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// The success result of the call is ignored. A failed query shows up only through the
        /// asserts on the returned Results.
        /// </summary>
        private static Results Rows(string sql)
        {
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            return rs;
        }

        private static string[] Column(Results rs, string sField)
        {
            // Moves the cursor to each row in turn and reads the field as a string, so the array
            // keeps the row order. An empty result gives an empty array, and the cursor is left on
            // the last row.
            return Enumerable.Range(0, rs.RecordCount()).Select(i => { rs.MoveTo(i); return rs.FieldValueString(sField); }).ToArray();
        }

        [Fact]
        public void OrdersAndWebOrdersAreListedByModePagedAndSearched()
        {
            Seed(41000);
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item, Price) VALUES (41001, 'I41001', 10)");
            // S41003 belongs to the other customer, 41002, so it must never appear in any list
            // below. S41002 is 60 days old, which puts it outside the 30-day mode.
            TestDb.Exec($"INSERT INTO SOOrders (SOID, SONumber, CustomerID, StatusID, Date, PONumber) VALUES (41001, 'S41001', 41001, 1, '{Days(1)}', 'PO-A'), (41002, 'S41002', 41001, 2, '{Days(60)}', 'PO-B'), (41003, 'S41003', 41002, 1, '{Days(1)}', '')");
            // S41001 has a quantity of 2 at a price of 10, so its QTotal is 20. S41003 has no
            // detail lines.
            TestDb.Exec("INSERT INTO SOOrderDetails (DetailID, SOID, ItemID, Quantity, Price) VALUES (41001, 41001, 41001, 2, 10), (41002, 41002, 41001, 1, 10)");
            // W41002 already points to SO 41002 and is 40 days old. W41001 has no SOID and is 1
            // day old.
            TestDb.Exec($"INSERT INTO SOQuotes (QuoteID, QuoteNumber, CustomerID, ShipToID, Date, SOID) VALUES (41001, 'W41001', 41001, 41001, '{Days(1)}', NULL), (41002, 'W41002', 41001, 41001, '{Days(40)}', 41002)");
            TestDb.Exec("INSERT INTO SOQuoteDetails (QuoteID, ItemID, Quantity, Price) VALUES (41001, 41001, 1, 10)");

            // SalesOrderList.Load(mode): 2 the last 30 days, 3 all (a page of one), 1 newly submitted, 4 and 5 previous web orders.
            Results rs = Rows("EXEC einfo_Sales_GetOrderList_paging 41001, 0, '', 0, 1, 10");
            // The arguments are customer 41001, not all orders, no type filter, not master mode,
            // page 1 and page size 10. Only S41001 falls in the last 30 days. Its ship-to fields
            // come from customer 41001's own name and address.
            Assert.Equal(new object[] { "S41001", 20.0, "PO-A", "Sales 41001", "1 Main Street" },
                new object[] { rs.FieldValueString("QuoteNumber"), rs.NZFieldValueDouble("QTotal"), rs.FieldValueString("PONumber"), rs.FieldValueString("ShipToName"), rs.FieldValueString("ShipToAddress") });
            Assert.Equal(1, rs.RecordCount());
            // This call asks for all orders with a page size of 1, so page 2 holds one row. That
            // row is S41002, which means page 1 held the newer order, S41001.
            rs = Rows("EXEC einfo_Sales_GetOrderList_paging 41001, 1, '', 0, 2, 1");
            Assert.Equal(new[] { "S41002" }, Column(rs, "QuoteNumber"));
            // The total count is read from the second result table. It is 2 because S41003 belongs
            // to another customer and is not counted.
            Assert.Equal("2", rs._InternalRs.Tables[1].Rows[0]["TotalCount"].ToString());
            // W41002 already has an SOID, so only W41001 is listed here.
            Assert.Equal(new[] { "W41001" }, Column(Rows("EXEC einfo_Sales_GetQuoteList_paging 41001, 0, 1, 10"), "QuoteNumber"));
            // The All procedure lists W41001 and W41002 whether or not they have an SOID and
            // whatever their age.
            Assert.Equal(new[] { "W41001", "W41002" }, Column(Rows("EXEC einfo_Sales_GetQuoteList_All 41001, 0"), "QuoteNumber"));
            // W41002 is 40 days old, so only W41001 passes the 30-day filter.
            Assert.Equal(new[] { "W41001" }, Column(Rows("EXEC einfo_Sales_GetQuoteList_Last30 41001, 0"), "QuoteNumber"));

            // SalesOrderSearch and the previous orders' search.
            Assert.Equal(new[] { "S41002" }, Column(Rows("EXEC einfo_Sales_GetOrderList_Find '', 41001, '%PO-B%', 0"), "QuoteNumber"));
            // The pattern '%W410%' matches on the quote number, so both web orders are returned.
            Assert.Equal(new[] { "W41001", "W41002" }, Column(Rows("EXEC einfo_Sales_GetQuoteList_Find 41001, '%W410%', 0"), "QuoteNumber"));
        }

        [Fact]
        public void AnOrderIsViewedAndANewOneSubmittedWithTwoLines()
        {
            Seed(41100);
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item, Description, Price) VALUES (41101, 'I41101', 'Toner', 10), (41102, 'I41102', 'Drum', 5)");
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID) VALUES (41101, 'E41101', 41101)");
            TestDb.Exec($"INSERT INTO SOOrders (SOID, SONumber, CustomerID, Date, PONumber) VALUES (41101, 'S41101', 41101, '{Days(3)}', 'PO-1')");
            // The line has a quantity of 3 at a price of 10, which gives an order total of 30. It
            // has one unit shipped and is tied to equipment E41101.
            TestDb.Exec("INSERT INTO SOOrderDetails (DetailID, SOID, ItemID, Quantity, Shipped, Price, EquipmentID) VALUES (41101, 41101, 41101, 3, 1, 10, 41101)");
            TestDb.Exec($"INSERT INTO SOShipments (ShipmentID, ShipmentNumber, SOID, ShipDate) VALUES (41101, 'H41101', 41101, '{Days(2)}')");
            TestDb.Exec($"INSERT INTO ARInvoices (InvoiceID, InvoiceNumber, CustomerID, InvoiceDate, InvoiceTotal, SOID) VALUES (41101, 'N41101', 41101, '{Days(1)}', 10, 41101)");

            SalesOrder order = new SalesOrder();
            // Access is granted because SO 41101 belongs to the signed-in customer.
            Assert.True(order.CanAccessSalesOrder(41101));
            order.Load(41101, false);
            Assert.Equal(new object[] { "S41101", "PO-1", 30.0, "C41101", "Toner", "E41101", 1.0, "H41101", "N41101" }, new object[] { order.SalesOrderNumber, order.PONumber,
                order.SalesOrderTotal, order.ShipToCustomerNumber, order.Items.Single().ItemDescription, order.Items[0].EquipmentNumber, order.Items[0].Shipped,
                order.Shipments.Single().ShipmentNumber, order.Invoices.Single().InvoiceNumber });

            // SalesOrder (id 0) and SalesOrderSaveMultiple.
            SalesOrder added = new SalesOrder();
            // Loading id 0 fills in the defaults for a new order: the customer's blanket PO as the
            // PO number and the signed-in customer as the ship-to.
            added.Load(0, false);
            Assert.Equal(new object[] { "BPO41100", 41101, "Sales 41101" }, new object[] { added.PONumber, added.ShipToID, added.ShipToName });
            added.Items = new List<SalesOrderItem> { new SalesOrderItem { ItemID = 41101, Quantity = 2, DisplayPrice = 1 }, new SalesOrderItem { ItemID = 41102, Quantity = 3, EquipmentID = 41101 } };
            SalesOrder elsewhere = new SalesOrder { ShipToID = 41102, Items = new List<SalesOrderItem>() };
            // The action returns a JsonResult whose Data is a list with one response per input
            // order. Index is the order's position in the input list.
            List<DGSalesOrderResponse> saved = (List<DGSalesOrderResponse>)((JsonResult)PortalRequest.Controller(new SalesController())
                .SalesOrderSaveMultiple(new List<SalesOrder> { elsewhere, added })).Data;
            // The orders are saved one at a time, so the failure at index 0 does not stop the
            // order at index 1 from being saved.
            Assert.Equal(new[] { "False 0", "True 1" }, saved.Select(r => $"{r.IsSuccess} {r.Index}"));
            string sNumber = saved[1].OrderNumber;

            SalesOrder read = new SalesOrder();
            // The save set added.SalesOrderID. The saved order is found as a newly submitted web
            // order (QuotesNew).
            Assert.True(read.CanAccessQuote(added.SalesOrderID, SalesOrderListMode.QuotesNew));
            read.Load(added.SalesOrderID, true);
            Assert.Equal(new object[] { sNumber, "BPO41100", 35.0, "Sales 41101" }, new object[] { read.SalesOrderNumber, read.PONumber, read.SalesOrderTotal, read.ShipToName });
            // A line with no equipment reads back an EquipmentID of 0.
            Assert.Equal(new[] { "I41101 2 10 0", "I41102 3 5 41101" }, read.Items.Select(i => $"{i.ItemNumber} {i.Quantity} {i.DisplayPrice} {i.EquipmentID}"));
        }

        [Fact]
        public void OrderedItemsAreListedByStateAndAShipmentWithItsPackages()
        {
            Seed(41200);
            // I41203 is the only item that is not stocked. That is why its shipment line below
            // reads IsStocked "No".
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item, Description, Stocked) VALUES (41201, 'I41201', 'New', 1), (41202, 'I41202', 'Picked', 1), (41203, 'I41203', 'Shipped', 0), (41204, 'I41204', 'Back', 1), (41205, 'I41205', 'Canceled', 1)");
            TestDb.Exec($"INSERT INTO SOOrders (SOID, SONumber, CustomerID, Date) VALUES (41201, 'S41201', 41201, '{Days(2)}')");
            // Each line is in one state: 41201 is new (2 at 4 = 8), 41203 is shipped, 41204 is
            // back-ordered (2), and 41205 is canceled.
            TestDb.Exec("INSERT INTO SOOrderDetails (DetailID, SOID, ItemID, Quantity, Canceled, Shipped, BackOrdered, Price) VALUES (41201, 41201, 41201, 2, 0, 0, 0, 4), (41202, 41201, 41202, 3, 0, 0, 0, 0), "
                + "(41203, 41201, 41203, 1, 0, 1, 0, 0), (41204, 41201, 41204, 2, 0, 0, 2, 0), (41205, 41201, 41205, 1, 1, 0, 0, 0)");
            // Two units of item 41202 are picked here. That quantity is what the Picked mode reads
            // back as 2.
            TestDb.Exec("INSERT INTO SOQOrderDetails (SOID, ItemID, WarehouseID, BinID, Quantity) VALUES (41201, 41202, 1, 1, 2)");

            // SalesOrderItemList.Load(mode) and the column each mode reads.
            string[] asProcs = { "All", "Picked", "Shipped30", "BackOrdered", "Canceled30" };
            string[] asColumns = { "DisplayAmount", "Picketed", "Shipped", "Backordered", "Canceled" };
            for (int i = 0; i < 5; i++)
            {
                Command cmd = new Command();
                cmd.SetProcedure($"einfo_Sales_GetOrderDetailList_{asProcs[i]}_Paging");
                cmd.AddInt("@CustomerID", 41201);
                cmd.AddString("@OrderTypes", "");
                cmd.AddBool("@IsMasterMode", false);
                cmd.AddInt("@CurPage", 1);
                cmd.AddInt("@PageSize", 10);
                // The total row count comes back as an OUT parameter, not as a second result
                // table.
                cmd.AddInt("@TotalCount", 0, Command.ParameterDirection.OUT);
                Assert.True(Connection.ExecuteCommandWithRs(cmd, out Results rs));
                // For mode i, the expected item description and value are taken from position i of
                // these inline arrays. For example, i = 0 (All) gives "New" with a DisplayAmount
                // of 2×4 = 8. Every mode reports a total count of 1.
                Assert.Equal(new object[] { 1, "S41201", new[] { "New", "Picked", "Shipped", "Back", "Canceled" }[i], new[] { 8.0, 2, 1, 2, 1 }[i] },
                    new object[] { cmd.NZParameterInt("@TotalCount"), rs.FieldValueString("SONumber"), rs.FieldValueString("ItemDescription"), rs.NZFieldValueDouble(asColumns[i]) });
            }

            // SalesOrderShipment.Load.
            TestDb.Exec($"INSERT INTO SOShipments (ShipmentID, ShipmentNumber, SOID, ShipDate, ShipMethod, Freight, Weight) VALUES (41201, 'H41201', 41201, '{Days(1)}', 'Ground', 7.5, 12)");
            TestDb.Exec("INSERT INTO SOShipmentDetails (ShipmentID, ItemID, SerialNumber, Shipped) VALUES (41201, 41203, 'SN1', 1)");
            TestDb.Exec("INSERT INTO SOShipmentPackages (ShipmentPackageID, ShipmentID, PackageNumber, TrackingNumber, ShipmentURL, Weight) VALUES (41201, 41201, 'P1', 'T1', 'https://track/T1', 5), (41202, 41201, 'P2', 'T2', '', 7)");
            // The customer and the ship-to both resolve to the order's customer, Sales 41201. The
            // freight of 7.5 comes straight from the shipment row.
            Results ship = Rows("EXEC einfo_Sales_GetShipmentDetails 41201");
            Assert.Equal(new object[] { "S41201", "H41201", "Sales 41201", "Sales 41201", "Ground", 7.5 }, new object[] { ship.FieldValueString("SONumber"), ship.FieldValueString("ShipmentNumber"),
                ship.FieldValueString("CustomerName"), ship.FieldValueString("ShipToName"), ship.FieldValueString("ShipMethod"), ship.NZFieldValueDouble("Freight") });
            Results items = Rows("EXEC einfo_Sales_GetShipmentItems 41201");
            // ShipmentDescription holds the item's description ("Shipped"). IsStocked turns
            // Stocked = 0 into "No".
            Assert.Equal(new object[] { "I41203", "Shipped", "No", "SN1", 1.0 }, new object[] { items.FieldValueString("ItemName"), items.FieldValueString("ShipmentDescription"),
                items.FieldValueString("IsStocked"), items.FieldValueString("SerialNumber"), items.NZFieldValueDouble("ShippedCount") });
            // Both packages are listed, including P2, which has an empty ShipmentURL.
            Assert.Equal(new[] { "T1", "T2" }, Column(Rows("EXEC einfo_Sales_GetShipmentPackageList 41201"), "TrackingNumber"));
        }

        [Fact]
        public void OrderEntryGivesCategoriesPreviousOrdersPricesItemsAndBillTo()
        {
            Seed(41300);
            TestDb.Exec("INSERT INTO ICCategories (CategoryID, Description) VALUES (41301, 'Toner 41301')");
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item, CategoryID, Price) VALUES (41301, 'I41301', 41301, 20), (41302, 'I41302', NULL, 8), (41309, 'M41309', NULL, 900)");
            // There are two price breaks: 15 from quantity 5 for any customer, and 12 from
            // quantity 10 for customer 41303 only.
            TestDb.Exec("INSERT INTO ICItemPrices (ItemID, CustomerID, MinQuantity, Price) VALUES (41301, NULL, 5, 15), (41301, 41303, 10, 12)");
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, Address, City, State, Zip) VALUES (41303, 'B41303', 'Bill 41303', '2 Bank Street', 'Dayton', 'OH', '45402')");
            // Customer 41303 becomes the bill-to of the signed-in customer. This is what makes the
            // 41303 price break apply.
            TestDb.Exec("UPDATE ARCustomers SET BillToID = 41303 WHERE CustomerID = 41301");

            Assert.Contains("Toner 41301", Column(Rows("EXEC einfo_Sales_GetItemCategories"), "Description"));

            // RecalcPrice: the price for all from 5, the bill-to's from 10.
            SalesOrderItem item = new SalesOrderItem();
            // A quantity of 1 gets the list price of 20. Quantity 5 reaches the any-customer break
            // of 15. Quantity 10 reaches the bill-to's break of 12.
            Assert.Equal(new[] { 20.0, 15, 12 }, new[] { 1, 5, 10 }.Select(q => { item.RecalcItemPrice(41301, q); return item.DisplayPrice; }));

            // SalesBillTo; the same bill-to again is already shown.
            SalesOrderBillTo billTo = new SalesOrderBillTo();
            Assert.True(billTo.Load(41301));
            Assert.Equal(new[] { "B41303", "Bill 41303", "2 Bank Street", "45402" }, new[] { billTo.BillTo.BillCustomerNumber, billTo.BillTo.Name, billTo.BillTo.Address, billTo.BillTo.Zip });
            SalesOrderBillTo again = new SalesOrderBillTo();
            // This is a new instance, yet the name comes back empty. The state that marks this
            // bill-to as shown is therefore kept outside the instance.
            Assert.True(again.Load(41301));
            Assert.Equal("", again.BillTo.Name);

            // The previous orders of the last 30 days, with their currency as the action adds it.
            TestDb.Exec($"INSERT INTO SOQuotes (QuoteID, QuoteNumber, CustomerID, ShipToID, Date) VALUES (41301, 'W41301', 41301, 41301, '{Days(5)}')");
            TestDb.Exec("INSERT INTO SOQuoteDetails (QuoteID, ItemID, Quantity, Price) VALUES (41301, 41302, 4, 8)");
            Results rs = Rows("EXEC einfo_Sales_GetQuoteList_Last30 41301, 0");
            // QTotal is 4×8 = 32. The CurrencyID on the row is turned into the symbol "$" by
            // GetCurrencyData.
            Assert.Equal(new object[] { "W41301", 32.0, "$" }, new object[] { rs.FieldValueString("QuoteNumber"), rs.NZFieldValueDouble("QTotal"), DGUtils.GetCurrencyData(rs.NZFieldValueInt("CurrencyID")).Symbol });

            // The supplies of an equipment's model (the mobile supply order), and the customer's PO settings.
            TestDb.Exec("INSERT INTO SCEquipments (EquipmentID, EquipmentNumber, CustomerID, ItemID) VALUES (41301, 'E41301', 41301, 41309)");
            TestDb.Exec("INSERT INTO ICItemSupplies (ItemID, SupplyItemID) VALUES (41309, 41301), (41309, 41302)");
            ItemList list = new ItemList();
            // The model's supplies are listed at their list prices, and each line carries the
            // equipment id. A third argument of 0 leaves the list unfiltered.
            list.Load(ItemListSelectionModes.ByEquipment, 41301, 0);
            Assert.Equal(new[] { "I41301 20 41301", "I41302 8 41301" }, list.Items.Select(i => $"{i.ItemNumber} {i.DisplayPrice} {i.EquipmentID}"));
            list = new ItemList();
            // A non-zero third argument narrows the list to that one supply item.
            list.Load(ItemListSelectionModes.ByEquipment, 41301, 41301);
            Assert.Equal(41301, list.Items.Single().ItemID);
            Assert.Equal("BPO41300", Sales.GetBlanketPO());
            // Both values come from the customer row that Seed inserted: BlanketPO 'BPO41300' and
            // RequirePONum 1.
            Assert.True(Sales.GetRequirePONum());
        }

        [Fact]
        public void AnotherCustomersOrdersAreRefusedAndAMasterSeesAndOrdersForItsLocations()
        {
            Seed(41400);
            // Location 41403 has 41401, the signed-in customer, as its master.
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, MasterCustomerID) VALUES (41403, 'C41403', 'Location 41403', 41401)");
            TestDb.Exec($"INSERT INTO SOOrders (SOID, SONumber, CustomerID, Date) VALUES (41401, 'S41401', 41402, '{Days(1)}'), (41402, 'S41402', 41403, '{Days(1)}')");
            // W41401 belongs to another customer. W41402 is the customer's own, but it is 40 days
            // old and already entered as SO 41401.
            TestDb.Exec($"INSERT INTO SOQuotes (QuoteID, QuoteNumber, CustomerID, ShipToID, Date, SOID) VALUES (41401, 'W41401', 41402, 41402, '{Days(1)}', NULL), (41402, 'W41402', 41401, 41401, '{Days(40)}', 41401)");

            SalesOrder order = new SalesOrder();
            Assert.False(order.CanAccessSalesOrder(41401));
            Assert.False(order.CanAccessSalesOrder(41402));
            Assert.False(order.CanAccessQuote(41401, SalesOrderListMode.QuotesAll));
            // An entered web order is no longer newly submitted, nor is an older one of the last 30 days.
            Assert.Equal(new[] { false, false, true }, new[] { SalesOrderListMode.QuotesNew, SalesOrderListMode.QuotesLast30Days, SalesOrderListMode.QuotesAll }.Select(m => order.CanAccessQuote(41402, m)));

            // Saving an order whose ship-to is another customer throws an exception instead of
            // storing the order.
            Assert.Throws<ApplicationException>(() => new SalesOrder { ShipToID = 41402 }.Save());

            // After this call, both the location's order and a save to the location's ship-to are
            // allowed.
            Customer.ChangeLocation(41401, true);
            Assert.True(order.CanAccessSalesOrder(41402));
            SalesOrder forLocation = new SalesOrder { ShipToID = 41403 };
            forLocation.Save();
            // Save fills in ShipToName from the ship-to customer.
            Assert.Equal("Location 41403", forLocation.ShipToName);
            // The fourth argument, master mode, pulls in the location's orders. With 0 on the next
            // line, the list is empty because 41401 has no orders of its own.
            Assert.Equal(new[] { "S41402" }, Column(Rows("EXEC einfo_Sales_GetOrderList_paging 41401, 1, '', 1, 1, 10"), "QuoteNumber"));
            Assert.Empty(Column(Rows("EXEC einfo_Sales_GetOrderList_paging 41401, 1, '', 0, 1, 10"), "QuoteNumber"));
        }

        [Fact]
        public void OnlyTheOrderTypesTheOptionAllowsAreShown()
        {
            Seed(41500);
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item) VALUES (41501, 'I41501')");
            // There is one order of each type, 1, 2 and 3, all dated yesterday.
            TestDb.Exec($"INSERT INTO SOOrders (SOID, SONumber, CustomerID, Date, SOTypeID) VALUES (41501, 'S41501', 41501, '{Days(1)}', 1), (41502, 'S41502', 41501, '{Days(1)}', 2), (41503, 'S41503', 41501, '{Days(1)}', 3)");
            TestDb.Exec("INSERT INTO SOOrderDetails (DetailID, SOID, ItemID, Quantity) VALUES (41501, 41501, 41501, 1), (41502, 41502, 41501, 1), (41503, 41503, 41501, 1)");
            // The option value "2, 3" is passed to the procedure unchanged, as its order-types
            // string.
            Globals.Configuration.SetOption("SaleOrdersAllowedShow", "2, 3", false);

            // As SalesOrderList.Load builds it.
            SQLString sql = new SQLString("EXEC einfo_Sales_GetOrderList_paging [@CustomerID], [@AllOrders], [@OrderTypes], [@IsMasterMode], [@CurPage], [@PageSize]");
            sql.addInt("@CustomerID", 41501);
            sql.addBool("@AllOrders", true);
            // The option is cut to 255 characters, so a longer list would be cut off before it
            // reaches the procedure.
            sql.addString("@OrderTypes", Globals.Environment.TrimStringToLength(Globals.Configuration.GetOption("SaleOrdersAllowedShow"), 255));
            sql.addBool("@IsMasterMode", false);
            sql.addInt("@CurPage", 1);
            sql.addInt("@PageSize", 10);
            // The type 1 order is left out. S41503 is expected before S41502.
            Assert.Equal(new[] { "S41503", "S41502" }, Column(Rows(sql.getSQLString()), "QuoteNumber"));
            // An empty types string applies no filter, so all three orders are returned.
            Assert.Equal(3, Column(Rows("EXEC einfo_Sales_GetOrderList_paging 41501, 1, '', 0, 1, 10"), "QuoteNumber").Length);
        }

        [Fact]
        public void AForeignCurrencyCustomerOrdersInItsBillTosCurrency()
        {
            Seed(41600);
            // The exchange rate is 0.5 and there are 3 minor units. These two values drive the
            // price and the format asserted below.
            TestDb.Exec("INSERT INTO Currencies (CurrencyID, Currency, Symbol, ExchangeRate, MinorUnits) VALUES (41601, 'E41', 'E', 0.5, 3)");
            TestDb.Exec("INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName, CurrencyID) VALUES (41603, 'B41603', 'Bill 41603', 41601)");
            TestDb.Exec("UPDATE ARCustomers SET BillToID = 41603 WHERE CustomerID = 41601");
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item, Price) VALUES (41601, 'I41601', 10)");
            // The session flag is set here, before any of the currency calls below.
            System.Web.HttpContext.Current.Session["MultiCurrencyEnabled"] = true;

            DGCurrencyData data = DGUtils.GetBillToCurrency(41601);
            Assert.Equal(new object[] { 41601, "E41", "E", 0.5, 3, false }, new object[] { data.CurrencyID, data.Currency, data.Symbol, data.ExchangeRate, data.MinorUnits, data.IsHomeCurrency });
            // Customer 41602 has no bill-to currency, so the result falls back to USD.
            Assert.Equal("USD", DGUtils.GetBillToCurrency(41602).Currency);
            Assert.Equal("E", DGUtils.GetCurrencyData(41601).Symbol);
            // The thread culture is saved here and put back after FormatValue, so the formatting
            // call does not affect the code that runs after it.
            System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            // 12.5 is written with the currency's 3 minor units and its symbol, which gives
            // "E12.500".
            Assert.Equal("E12.500", DGUtils.FormatValue(12.5, "c", 41601));
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;

            // The new-order page (SalesOrder with no id) opens in the bill-to's currency.
            ViewResult page = (ViewResult)PortalRequest.Controller(new SalesController()).SalesOrder();
            Assert.Equal(new object[] { "SalesOrderAdd", 41601, "E", 3, true },
                new object[] { page.ViewName, page.ViewBag.InitialCurrencyID, page.ViewBag.InitialSymbol, page.ViewBag.InitialMinorUnits, page.ViewBag.DisplayDisclaimer });

            // The item's price is 10. Converted at the rate of 0.5, the line price is 5, and 2
            // units give a total of 10.
            SalesOrder order = new SalesOrder { Items = new List<SalesOrderItem> { new SalesOrderItem { ItemID = 41601, Quantity = 2 } } };
            order.Save();
            Assert.Equal(new object[] { 41601, 5.0, 10.0 }, new object[] { order.CurrencyID, order.Items[0].DisplayPrice, order.SalesOrderTotal });
        }

        [Fact]
        public void ASupplyOrderOfAnItemInvoicedWithin30DaysIsToBeReviewed()
        {
            Seed(41700);
            TestDb.Exec("INSERT INTO ICItems (ItemID, Item) VALUES (41701, 'I41701'), (41702, 'I41702')");
            // N41701 belongs to customer 41702 and is 10 days old. N41702 belongs to 41701 and is
            // 40 days old.
            TestDb.Exec($"INSERT INTO ARInvoices (InvoiceID, InvoiceNumber, CustomerID, InvoiceDate) VALUES (41701, 'N41701', 41702, '{Days(10)}'), (41702, 'N41702', 41701, '{Days(40)}')");
            TestDb.Exec("INSERT INTO ARInvoiceDetails (InvoiceDetailID, InvoiceID, ItemNumber, EquipmentID, Quantity) VALUES (41701, 41701, 'I41701', 41701, 1), (41702, 41702, 'I41702', NULL, 1)");

            // As MobileController.SalesOrderSave asks for each line: a service invoice for the equipment.
            Assert.Contains("N41701", new LastSalesServiceInvoiceInformation(41701, 41701, DateTime.Now, 41701, 41701).WarningMessage);
            // An equipment of 0 turns up no invoice for item 41701, so no warning is given.
            Assert.Equal("", new LastSalesServiceInvoiceInformation(41701, 41701, DateTime.Now, 41701, 0).WarningMessage);
            // Item 41702 was invoiced 40 days before the given date, which is outside the 30-day
            // window.
            Assert.Equal("", new LastSalesServiceInvoiceInformation(41701, 41701, DateTime.Now, 41702, 0).WarningMessage);
            // Measured from a date 20 days back, the same invoice is only 20 days old, so the
            // warning names the item.
            Assert.Contains("I41702", new LastSalesServiceInvoiceInformation(41701, 41701, DateTime.Now.AddDays(-20), 41702, 0).WarningMessage);

            // With the SaleOrdersAllowWarnings option the phone's order is stored and is to be reviewed.
            Globals.Configuration.SetOption("SaleOrdersAllowWarnings", "1", false);
            SalesOrder order = new SalesOrder { Items = new List<SalesOrderItem> { new SalesOrderItem { ItemID = 41701, Quantity = 1, EquipmentID = 41701 } } };
            // With the option set, a line that would trigger a warning does not stop the order.
            // The action returns "review_required" and the order is still saved, as the id check
            // on the next line shows.
            Assert.Equal("review_required", PortalRequest.Controller(new MobileController()).SalesOrderSave(order));
            Assert.True(order.SalesOrderID > 0);
        }
    }
}
