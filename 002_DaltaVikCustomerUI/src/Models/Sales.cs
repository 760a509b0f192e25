/*
 * Loads sales data for the signed-in customer: order and quote lists, order lines grouped by
 * fulfilment state, a shipment with its items and packages, a billing address and item categories.
 * Each loader first calls DGUtils.SimpleAccessCheck for a rights feature and uses the customer ID
 * it returns. It then builds a stored-procedure call through SQLString or Command and walks the
 * Results rows with HasMoreRecords and MoveNext, mapping columns into plain model objects. Paging
 * state lives in each list's PageInfo: the caller sets CurrentPage and ItemsPerPage before Load,
 * and Load writes TotalItems. Loaders append to their lists without clearing them, so calling Load
 * twice on one instance accumulates rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DG.DB;
using DaltaVik.CustomerUI.Domain;
using Globals;
using DaltaVik.CustomerUI.HtmlHelpers;
using Environment = Globals.Environment;

namespace DaltaVik.CustomerUI.Models
{
    /// <summary>
    /// Holds one page or one search result of orders or quotes. Both Load overloads append into
    /// SalesOrders and return with the list untouched when the SALES access check fails.
    /// </summary>
    public class SalesOrderList
    {
        /// <summary>
        /// CurrentPage and ItemsPerPage are read when the paged procedures are called. TotalItems
        /// is written only when the result carries a second table.
        /// </summary>
        public PageInfo PageInfo = new PageInfo();
        public string SearchText = "";
        public string ListTitle = "";
        public List<SalesOrder> SalesOrders = new List<SalesOrder>();

        public void Load(String searchText, bool isQuote)
        {
            int customerID, masterCustomerID, features;
            if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.SALES, out customerID, out masterCustomerID, out features)) return;

            // The configuration option is passed through TrimStringToLength with a limit of 255,
            // the same limit applied to the search text below.
            string orderTypes = Environment.TrimStringToLength(Configuration.GetOption("SaleOrdersAllowedShow"), 255);

            SQLString sql = new SQLString();
            // Wraps the input in percent signs before trimming, so a search for 1234 is sent as
            // %1234%.
            searchText = Environment.TrimStringToLength(String.Format("%{0}%", searchText), 255);
            if (isQuote == false)
            {
                sql.Append("EXEC einfo_Sales_GetOrderList_Find [@OrderTypes], [@CustomerID], [@SearchText], [@IsMasterMode]");
                sql.addString("@OrderTypes", orderTypes);
            }
            else
            {
                sql.Append("EXEC einfo_Sales_GetQuoteList_Find [@CustomerID], [@SearchText], [@IsMasterMode]");
            }
            // Both procedure texts use @CustomerID, @SearchText and @IsMasterMode, so these are
            // bound once after the branch instead of in each arm.
            sql.addInt("@CustomerID", customerID);
            sql.addString("@SearchText", searchText);
            // Master mode comes from the session, not from the access check, so the same customer
            // ID can list different rows depending on session state.
            sql.addBool("@IsMasterMode", Environment.Session.IsMasterMode);
            Results rs;
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // Orders and quotes come back with the same column names (QuoteID, QuoteNumber,
                // QDate, QTotal), so one mapping serves both procedures.
                while (rs.HasMoreRecords())
                {
                    SalesOrder soObj = new SalesOrder();
                    soObj.SalesOrderID = rs.NZFieldValueID("QuoteID");
                    soObj.SalesOrderNumber = rs.NZFieldValueString("QuoteNumber");
                    soObj.SalesOrderDate = rs.NZFieldValueDateTime("QDate");
                    soObj.PONumber = rs.NZFieldValueString("PONumber");
                    soObj.SalesOrderTotal = rs.NZFieldValueDouble("QTotal");
                    soObj.CurrencyID = rs.NZFieldValueInt("CurrencyID");
                    soObj.ShipToCustomerNumber = rs.NZFieldValueString("CustomerNumber");
                    soObj.ShipToName = rs.NZFieldValueString("ShipToName");
                    soObj.ShipToAddress = rs.NZFieldValueString("ShipToAddress");
                    soObj.ShipToCity = rs.NZFieldValueString("ShipToCity");
                    soObj.ShipToState = rs.NZFieldValueString("ShipToState");
                    soObj.ShipToZip = rs.NZFieldValueString("ShipToZip");
                    SalesOrders.Add(soObj);
                    rs.MoveNext();
                }
            }
            rs.Dispose();
        }

        /// <summary>
        /// Mode overload: mode takes a SalesOrderListMode value, and text is used only by
        /// QuotesSearch. PageInfo.Mode is set before the access check, so it reflects the requested
        /// mode even when the check fails and nothing loads.
        /// </summary>
        public void Load(int mode, string text="")
        {
            PageInfo.Mode = mode;
            int customerID, masterCustomerID, features;
            string orderTypes = Environment.TrimStringToLength(Configuration.GetOption("SaleOrdersAllowedShow"), 255);

            SQLString sql = new SQLString();
            if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.SALES, out customerID, out masterCustomerID, out features)) return;

            // Recent30 and All call the same procedure and differ only in @AllOrders (false or
            // true). QuotesNew is paged without order types. QuotesAll, QuotesLast30Days and
            // QuotesSearch send no page parameters.
            switch (mode)
            {
                case SalesOrderListMode.Recent30:
                    sql.Append("EXEC einfo_Sales_GetOrderList_paging [@CustomerID], [@AllOrders], [@OrderTypes], [@IsMasterMode], [@CurPage], [@PageSize]");
                    sql.addBool("@AllOrders", false);
                    sql.addString("@OrderTypes", orderTypes);
                    sql.addInt("@CurPage", PageInfo.CurrentPage);
                    sql.addInt("@PageSize", PageInfo.ItemsPerPage);
                    break;
                case SalesOrderListMode.All:
                    sql.Append("EXEC einfo_Sales_GetOrderList_paging [@CustomerID], [@AllOrders], [@OrderTypes], [@IsMasterMode], [@CurPage], [@PageSize]");
                    sql.addBool("@AllOrders", true);
                    sql.addString("@OrderTypes", orderTypes);
                    sql.addInt("@CurPage", PageInfo.CurrentPage);
                    sql.addInt("@PageSize", PageInfo.ItemsPerPage);
                    break;
                case SalesOrderListMode.QuotesNew:
                    sql.Append("EXEC einfo_Sales_GetQuoteList_paging [@CustomerID], [@IsMasterMode], [@CurPage], [@PageSize]");
                    sql.addInt("@CurPage", PageInfo.CurrentPage);
                    sql.addInt("@PageSize", PageInfo.ItemsPerPage);
                    break;
                case SalesOrderListMode.QuotesAll:
                    sql.Append("EXEC einfo_Sales_GetQuoteList_All [@CustomerID], [@IsMasterMode]");
                    break;
                case SalesOrderListMode.QuotesLast30Days:
                    sql.Append("EXEC einfo_Sales_GetQuoteList_Last30 [@CustomerID], [@IsMasterMode]");
                    break;
                case SalesOrderListMode.QuotesSearch:
                    sql.Append("EXEC einfo_Sales_GetQuoteList_Find [@CustomerID], [@SearchText], [@IsMasterMode]");
                    // Here the text is wrapped in percent signs but not trimmed, so abc becomes
                    // %abc%.
                    sql.addString("@SearchText", String.Format("%{0}%", text));
                    break;
            }

            // Every procedure text above uses @CustomerID and @IsMasterMode, so these are bound
            // once after the switch.
            sql.addInt("@CustomerID", customerID);
            sql.addBool("@IsMasterMode", Environment.Session.IsMasterMode);
            Results rs;
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                // When the result has a second table, the TotalCount in its first row becomes
                // TotalItems. For example, a count of 57 with ItemsPerPage 20 gives three pages.
                // With a single table, TotalItems keeps whatever value it had before.
                if (rs._InternalRs.Tables.Count > 1) {
                    PageInfo.TotalItems = Convert.ToInt32(rs._InternalRs.Tables[1].Rows[0]["TotalCount"].ToString());
                }
                while (rs.HasMoreRecords())
                {
                    SalesOrder soObj = new SalesOrder();
                    soObj.SalesOrderID = rs.NZFieldValueID("QuoteID");
                    soObj.SalesOrderNumber = rs.NZFieldValueString("QuoteNumber");
                    soObj.SalesOrderDate = rs.NZFieldValueDateTime("QDate");
                    soObj.PONumber = rs.NZFieldValueString("PONumber");
                    soObj.SalesOrderTotal = rs.NZFieldValueDouble("QTotal");
                    soObj.CurrencyID = rs.NZFieldValueInt("CurrencyID");
                    soObj.ShipToCustomerNumber = rs.NZFieldValueString("CustomerNumber");
                    soObj.ShipToName = rs.NZFieldValueString("ShipToName");
                    soObj.ShipToAddress = rs.NZFieldValueString("ShipToAddress");
                    soObj.ShipToCity = rs.NZFieldValueString("ShipToCity");
                    soObj.ShipToState = rs.NZFieldValueString("ShipToState");
                    soObj.ShipToZip = rs.NZFieldValueString("ShipToZip");
                    soObj.ShipToCountry = rs.NZFieldValueString("ShipToCountry");
                    // Copies the list mode onto each row. The search overload leaves Mode and
                    // ShipToCountry unset on its rows.
                    soObj.Mode = mode;
                    SalesOrders.Add(soObj);
                    rs.MoveNext();
                }
            }
            rs.Dispose();
        }
    }

    /// <summary>
    /// Line-level record shared by the item lists and the shipment item list. Each loader fills
    /// only the subset of properties its procedure returns.
    /// </summary>
    public class SalesOrderItem
    {
        public int SalesOrderID { get; set; }
        public int ItemID { get; set; }
        public string LineNumber { get; set; }
        public string ItemNumber { get; set; }
        public string SalesOrderNumber { get; set; }
        public DateTime SalesOrderDate { get; set; }
        public string ItemDescription { get; set; }
        public double Quantity { get; set; }
        public double DisplayPrice { get; set; }
        public double DisplayAmount { get; set; }
        public double BackOrdered { get; set; }
        public double Canceled { get; set; }
        public double Picked { get; set; }
        public double Shipped { get; set; }
        public int EquipmentID { get; set; }
        public string EquipmentNumber { get; set; }
        public int ContractID { get; set; }
        public int TaxFlag { get; set; }
        public int TaxFlagID { get; set; }
        public int Index { get; set; }
        public string PriceID { get; set; }
        public string ExtPriceID { get; set; }
        public int CurrencyID { get; set; }
        public string Symbol { get; set; }
        public int MinorUnits { get; set; }
        public string IsStocked { get; set; }
        public string SerialNumber { get; set; }
        public double Fulfilled { get; set; }
        public double Reversed { get; set; }

        /// <summary>
        /// Only these six strings start empty. PriceID, ExtPriceID, Symbol and EquipmentNumber stay
        /// null until set.
        /// </summary>
        public SalesOrderItem()
        {
            LineNumber = "";
            ItemNumber = "";
            SalesOrderNumber = "";
            ItemDescription = "";
            IsStocked = "";
            SerialNumber = "";
        }

        public void RecalcItemPrice(int ItemID, int Quantity)
        {
            Command cmd = new Command();
            cmd.SetProcedure("einfo_Sales_RecalcPrice");
            cmd.AddInt("@ItemID", ItemID);
            cmd.AddInt("@Quantity", Quantity);
            cmd.AddInt("@CustomerID", Environment.Session.CustomerID);
            // DisplayPrice is a double, so it is cast to currency for the parameter and cast back
            // when read at the end.
            cmd.AddCurrency("@CalculatedPrice", (currency)DisplayPrice, Command.ParameterDirection.INOUT);
            Connection.ExecuteCommand(cmd);

            DisplayPrice = (double)cmd.ParameterCurrency("@CalculatedPrice");
        }
    }

    /// <summary>
    /// One page of order lines filtered by fulfilment state, chosen through a
    /// SalesOrderItemListMode value.
    /// </summary>
    public class SalesOrderItemList
    {
        public PageInfo PageInfo = new PageInfo();
        public string ListTitle = "";
        /// <summary>
        /// Stays Shipped30 until Load overwrites it with the requested mode.
        /// </summary>
        public int Mode = SalesOrderItemListMode.Shipped30;
        public List<SalesOrderItem> Items = new List<SalesOrderItem>();

        /// <summary>
        /// Stores the mode on both the list and PageInfo before the SALES access check, then picks
        /// one of five paged procedures. Each is called with the same parameter set, and the total
        /// row count returns through an output parameter instead of a second table.
        /// </summary>
        public void Load(int mode)
        {
            Mode = mode;
            PageInfo.Mode = mode;
            int customerID, masterCustomerID, features;
            string orderTypes = Environment.TrimStringToLength(Configuration.GetOption("SaleOrdersAllowedShow"), 255);

            Command cmd = new Command();
            if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.SALES, out customerID, out masterCustomerID, out features)) return;

            // Canceled maps to the Canceled30 procedure and New maps to the All procedure.
            switch (mode)
            {
                case SalesOrderItemListMode.Picked:
                    cmd.SetProcedure("einfo_Sales_GetOrderDetailList_Picked_Paging");
                    break;
                case SalesOrderItemListMode.Shipped30:
                    cmd.SetProcedure("einfo_Sales_GetOrderDetailList_Shipped30_Paging");
                    break;
                case SalesOrderItemListMode.BackOrdered:
                    cmd.SetProcedure("einfo_Sales_GetOrderDetailList_BackOrdered_Paging");
                    break;
                case SalesOrderItemListMode.Canceled:
                    cmd.SetProcedure("einfo_Sales_GetOrderDetailList_Canceled30_Paging");
                    break;
                case SalesOrderItemListMode.New:
                    cmd.SetProcedure("einfo_Sales_GetOrderDetailList_All_Paging");
                    break;
            }
            cmd.AddInt("@CustomerID", customerID);
            // All five procedures receive @OrderTypes from the same configuration option used by
            // the order lists.
            cmd.AddString("@OrderTypes", orderTypes);
            cmd.AddBool("@IsMasterMode", Environment.Session.IsMasterMode);
            cmd.AddInt("@CurPage", PageInfo.CurrentPage);
            cmd.AddInt("@PageSize", PageInfo.ItemsPerPage);
            // Output parameter seeded with the current TotalItems. Its value after execution
            // becomes the new TotalItems.
            cmd.AddInt("@TotalCount", PageInfo.TotalItems, Command.ParameterDirection.OUT);
            Results rs;
            if (Connection.ExecuteCommandWithRs(cmd, out rs))
            {
                // NZParameterInt is read only when execution reports success. Otherwise TotalItems
                // keeps its previous value.
                PageInfo.TotalItems = cmd.NZParameterInt("@TotalCount");
                while (rs.HasMoreRecords())
                {
                    SalesOrderItem itemObj = new SalesOrderItem();
                    itemObj.SalesOrderID = rs.NZFieldValueID("SOID");
                    itemObj.SalesOrderNumber = rs.NZFieldValueString("SONumber");
                    itemObj.SalesOrderDate = rs.NZFieldValueDateTime("SODate");
                    itemObj.ItemDescription = rs.NZFieldValueString("ItemDescription");
                    itemObj.Quantity = rs.NZFieldValueDouble("Quantity");
                    itemObj.CurrencyID = rs.NZFieldValueInt("CurrencyID");
                    // Only the columns belonging to the chosen mode are read, so the other
                    // quantity properties stay 0. New is the only mode that fills price and
                    // amount.
                    switch (mode)
                    {
                        case SalesOrderItemListMode.New:
                            itemObj.DisplayPrice = rs.NZFieldValueDouble("DisplayPrice");
                            itemObj.DisplayAmount = rs.NZFieldValueDouble("DisplayAmount");
                            break;
                        case SalesOrderItemListMode.BackOrdered:
                            itemObj.BackOrdered = rs.NZFieldValueDouble("Backordered");
                            break;
                        case SalesOrderItemListMode.Canceled:
                            itemObj.Canceled = rs.NZFieldValueDouble("Canceled");
                            break;
                        case SalesOrderItemListMode.Picked:
                            // The Picked quantity is read from the column named Picketed.
                            itemObj.Picked = rs.NZFieldValueDouble("Picketed");
                            break;
                        case SalesOrderItemListMode.Shipped30:
                            itemObj.Shipped = rs.NZFieldValueDouble("Shipped");
                            break;
                    }
                    Items.Add(itemObj);
                    rs.MoveNext();
                }
            }
            rs.Dispose();
        }
    }

    /// <summary>
    /// Every field starts as an empty string, so a view can print any unset value without a null
    /// check.
    /// </summary>
    public class SalesOrdersSummaryValues
    {
        public string NewItems = "";
        public string PickedItems = "";
        public string ShippedItems = "";
        public string BackOrderedItems = "";
        public string CanceledItems = "";
        public string NewlySubmittedOrders = "";
        public string RecentOrders = "";
        public string AllOrders = "";
    }

    /// <summary>
    /// Invoice summary record with public fields. Nothing in this class loads data.
    /// </summary>
    public class SalesOrderInvoice
    {
        public int InvoiceID;
        public string InvoiceNumber = "";
        public DateTime InvoiceDate;
        public DateTime DueDate;
        public double Total;
        public int CurrencyID;
        public string PONumber = "";
    }

    /// <summary>
    /// One package of a shipment, filled by SalesOrderShipment.Load from the package list
    /// procedure.
    /// </summary>
    public class ShipmentPackage
    {
        public int PackageID;
        public string Number = "";
        public string ShipmentURL = "";
        public string TrackingNumber = "";
        public DateTime Date;
        public DateTime DeliveryDate;
        public double Weight;
    }

    /// <summary>
    /// Shipment header plus its Items and Packages lists, all filled by Load from three procedure
    /// calls keyed by ShipmentID.
    /// </summary>
    public class SalesOrderShipment
    {
        public int ShipmentID;
        public string ShipmentNumber = "";
        public string TrackingNumbers = "";
        public DateTime ShipDate;
        public DateTime DeliveryDate;
        public double Total;
        public int CurrencyID;
        public string SalesOrderNumber = "";
        public string Customer = "";
        public string ShipTo = "";
        public DateTime EstDeliveryDate;
        public double Weight;
        public string Description = "";
        public double Shipping;
        public double ShippingCost;
        public string ShipMethod = "";

        public List<SalesOrderItem> Items = new List<SalesOrderItem>();
        public List<ShipmentPackage> Packages = new List<ShipmentPackage>();

        /// <summary>
        /// Loads in three steps: the header, the shipped items, then the packages. The SQLString
        /// builder is reused across steps by calling Reset between them.
        /// </summary>
        public void Load(int id)
        {
            SQLString sql = new SQLString();
            int customerID, masterCustomerID, features;
            Results rs;

            // A zero or negative id returns before ShipmentID is assigned, so the object keeps its
            // defaults.
            if (id <= 0) return;
            ShipmentID = id;

            if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.SALES, out customerID, out masterCustomerID, out features)) return;

            sql.Append("EXEC einfo_Sales_GetShipmentDetails [@ShipmentID]");
            sql.addInt("@ShipmentID", ShipmentID);
            Connection.ExecuteSQLStringWithRs(sql, out rs);
            // Only the first header row is read. With no rows, the header fields keep their
            // defaults while items and packages still load.
            if (rs.HasMoreRecords())
            {
                SalesOrderNumber = rs.NZFieldValueString("SONumber");
                Customer = rs.NZFieldValueString("CustomerName");
                ShipmentNumber = rs.NZFieldValueString("ShipmentNumber");
                Description = rs.NZFieldValueString("Description");

                ShipDate = rs.NZFieldValueDateTime("ShipDate");
                EstDeliveryDate = rs.NZFieldValueDateTime("EstDeliveryDate");
                DeliveryDate = rs.NZFieldValueDateTime("DeliveryDate");
                ShipTo = rs.NZFieldValueString("ShipToName");
                ShipMethod = rs.NZFieldValueString("ShipMethod");
                Shipping = rs.NZFieldValueDouble("Freight");
                ShippingCost = rs.NZFieldValueDouble("FreightCost");
                Weight = rs.NZFieldValueDouble("Weight");
                CurrencyID = rs.NZFieldValueInt("CurrencyID");
            }
            rs.Dispose();
            // Reset clears the previous text and parameters before the builder is reused for the
            // next procedure.
            sql.Reset();

            // The SALES check runs again here and gates both the items and the packages queries.
            if (DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.SALES, out customerID, out masterCustomerID, out features))
            {
                sql.Append("EXEC einfo_Sales_GetShipmentItems [@ShipmentID]");
                sql.addInt("@ShipmentID", ShipmentID);
                Connection.ExecuteSQLStringWithRs(sql, out rs);
                while (rs.HasMoreRecords())
                {
                    SalesOrderItem soiObj = new SalesOrderItem();
                    // ItemName fills ItemNumber, and ShipmentDescription fills ItemDescription.
                    // Shipped, Fulfilled and Reversed hold the per-item counts.
                    soiObj.ItemNumber = rs.NZFieldValueString("ItemName");
                    soiObj.ItemDescription = rs.NZFieldValueString("ShipmentDescription");
                    soiObj.IsStocked = rs.NZFieldValueString("IsStocked");
                    soiObj.SerialNumber = rs.NZFieldValueString("SerialNumber");
                    soiObj.Shipped = rs.NZFieldValueDouble("ShippedCount");
                    soiObj.Fulfilled = rs.NZFieldValueDouble("FulfilledCount");
                    soiObj.Reversed = rs.NZFieldValueDouble("ReversedCount");
                    Items.Add(soiObj);
                    rs.MoveNext();
                }
                rs.Dispose();
                sql.Reset();

                // Packages are fetched with the same ShipmentID after the item results are
                // disposed and the builder is reset.
                sql.Append("EXEC einfo_Sales_GetShipmentPackageList [@ShipmentID]");
                sql.addInt("@ShipmentID", ShipmentID);
                Connection.ExecuteSQLStringWithRs(sql, out rs);
                while (rs.HasMoreRecords())
                {
                    ShipmentPackage ssObj = new ShipmentPackage();
                    ssObj.PackageID = rs.NZFieldValueID("ShipmentPackageID");
                    ssObj.ShipmentURL = rs.NZFieldValueString("ShipmentURL");
                    ssObj.Number = rs.NZFieldValueString("PackageNumber");
                    ssObj.TrackingNumber = rs.NZFieldValueString("TrackingNumber");
                    ssObj.Date = rs.NZFieldValueDateTime("PackageDate");
                    ssObj.DeliveryDate = rs.NZFieldValueDateTime("DeliveryDate");
                    ssObj.Weight = rs.NZFieldValueDouble("Weight");
                    Packages.Add(ssObj);
                    rs.MoveNext();
                }
                rs.Dispose();
            }
        }
    }

    /// <summary>
    /// Ship-to address record with public fields, all empty strings by default. Nothing in this
    /// class loads data.
    /// </summary>
    public class SalesOrderShipTo
    {
        public int ShipToID;
        public string ShipTo = "";
        public string Description = "";
        public string Attn = "";
        public string Address = "";
        public string City = "";
        public string State = "";
        public string Zip = "";
        public string Country = "";
        public string Phone = "";
        public string CustomerNumber = "";
        public string CustomerName = "";
    }

    /// <summary>
    /// Billing address fields filled by SalesOrderBillTo.Load. Attn and Phone are not set by that
    /// loader.
    /// </summary>
    public class SalesOrderBillToInfo
    {
        public string BillCustomerNumber = "";
        public string Name = "";
        public string Attn = "";
        public string Address = "";
        public string City = "";
        public string State = "";
        public string Zip = "";
        public string Phone = "";
    }

    public class SalesOrderBillTo
    {
        public SalesOrderBillToInfo BillTo = new SalesOrderBillToInfo();

        /// <summary>
        /// Loads the billing address for a customer id and caches that id in the session under
        /// SessionBillToID. Equals compares the boxed values, so a stored 5 matches an id of 5, and
        /// a missing key (null) never matches. On a match it returns true without querying and
        /// leaves BillTo as it already is.
        /// </summary>
        public bool Load(int id)
        {
            // If the session still holds the same bill-to customer, return
            if (Equals(System.Web.HttpContext.Current.Session["SessionBillToID"], id)) return true;

            // The id is stored before the query runs. A later call with the same id therefore
            // returns true even if this query found no row.
            System.Web.HttpContext.Current.Session["SessionBillToID"] = id;
            bool retVal = false;
            SQLString sql = new SQLString();
            sql.Append("EXEC einfo_Sales_GetCustomerBillingInfo [@CustomerID]");
            sql.addInt("@CustomerID", id);
            Results rs;
            // Runs without an access check, unlike the other loaders, and uses the id passed in
            // rather than a customer ID from SimpleAccessCheck.
            Connection.ExecuteSQLStringWithRs(sql, out rs);
            if (rs.HasMoreRecords())
            {
                BillTo.BillCustomerNumber = rs.NZFieldValueString("BillCustomerNumber");
                BillTo.Name = rs.NZFieldValueString("BillTo");
                BillTo.Address = rs.NZFieldValueString("BillAddress");
                BillTo.City = rs.NZFieldValueString("BillCity");
                BillTo.State = rs.NZFieldValueString("BillState");
                // The zip is passed through DGUtils.FormatZip with true before it is stored.
                BillTo.Zip = DGUtils.FormatZip(rs.NZFieldValueString("BillZip"), true);
                // The return value is true only when a billing row was found on this call.
                retVal = true;
            }
            rs.Dispose();
            sql.Reset();
            return retVal;
        }
    }

    /// <summary>
    /// One item category: its ID and description.
    /// </summary>
    public class SalesOrderCategory
    {
        public int CategoryID;
        public string Description = "";
    }

    /// <summary>
    /// Item categories for ordering by category, gated by the ORDERBYCATEGORY rights feature rather
    /// than SALES.
    /// </summary>
    public class SalesOrderCategories
    {
        public List<SalesOrderCategory> Categories = new List<SalesOrderCategory>();

        /// <summary>
        /// Returns the ORDERBYCATEGORY access check result. The true assigned to retVal is returned
        /// only when the check passes.
        /// </summary>
        public static bool ShowCategories()
        {
            bool retVal = true;

            int customerID, masterCustomerID, features;
            if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ORDERBYCATEGORY, out customerID, out masterCustomerID, out features)) return false;
            return retVal;
        }

        /// <summary>
        /// Appends every category from einfo_Sales_GetItemCategories. The procedure takes no
        /// customer parameter, so the customer ID only gates the call.
        /// </summary>
        public void Load()
        {
            int customerID, masterCustomerID, features;
            if (!DGUtils.SimpleAccessCheck(Environment.Constants.enmRightsFeatures.ORDERBYCATEGORY, out customerID, out masterCustomerID, out features)) return;

            SQLString sql = new SQLString();
            sql.Append("EXEC einfo_Sales_GetItemCategories");
            Results rs;
            Connection.ExecuteSQLStringWithRs(sql, out rs);
            while (rs.HasMoreRecords())
            {
                SalesOrderCategory catObj = new SalesOrderCategory();
                catObj.CategoryID = rs.NZFieldValueID("CategoryID");
                catObj.Description = rs.NZFieldValueString("Description");
                Categories.Add(catObj);
                rs.MoveNext();
            }
            rs.Dispose();
        }
    }

}
