/*
 * Reads sales orders and web quotes for the customer portal from the einfo_Sales_Documents and
 * einfo_Sales_DocumentLines views, and submits a new order as a quote. Access checks are separate
 * from loading: Load selects by ID and IsQuote alone, so callers check access with
 * CanAccessSalesOrder or CanAccessQuote first. Load with id 0 prepares a blank order shipping to
 * the session's customer. Save checks the ship-to, writes the quote and its lines in one
 * transaction, then reloads this object from the saved quote.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using Environment = Globals.Environment;

namespace DaltaVik.CustomerUI.Models
{
    /// <summary>
    /// A sales order, or an order submitted on the web (a quote until it is entered), with its
    /// lines; an order saved here is submitted as a quote.
    /// </summary>
    public class SalesOrder
    {
        public int SalesOrderID { get; set; }
        public string SalesOrderNumber { get; set; } = "";
        public DateTime SalesOrderDate { get; set; }
        public string PONumber { get; set; } = "";
        public double SalesOrderTotal { get; set; }
        /// <summary>
        /// The document's currency, or for a new order the currency of the customer's bill-to.
        /// </summary>
        public int CurrencyID { get; set; }
        public string Symbol { get; set; } = "";
        public int MinorUnits { get; set; }
        /// <summary>The list (SalesOrderListMode) the order was listed in.</summary>
        public int Mode { get; set; }
        public bool IsQuote { get; set; }
        /// <summary>The customer of the order: its ship-to.</summary>
        public int? CustomerID { get; set; }
        /// <summary>The location shipped to; 0: the session's customer.</summary>
        public int ShipToID { get; set; }
        public string ShipToCustomerNumber { get; set; } = "";
        public string ShipToName { get; set; } = "";
        public string ShipToAddress { get; set; } = "";
        public string ShipToCity { get; set; } = "";
        public string ShipToState { get; set; } = "";
        public string ShipToZip { get; set; } = "";
        public string ShipToCountry { get; set; } = "";
        public List<SalesOrderItem> Items { get; set; } = new List<SalesOrderItem>();
        /// <summary>
        /// Load appends to Shipments and Invoices without clearing them, unlike Items.
        /// </summary>
        public List<SalesOrderShipment> Shipments = new List<SalesOrderShipment>();
        public List<SalesOrderInvoice> Invoices = new List<SalesOrderInvoice>();

        /// <summary>
        /// Whether the order is the session customer's (in master mode, also one of its locations').
        /// </summary>
        public bool CanAccessSalesOrder(int iSalesOrderID)
        {
            // Orders use IsQuote 0 and add no extra condition.
            return CanAccess(0, iSalesOrderID, "");
        }

        /// <summary>
        /// Whether the quote is the session customer's and in the list of the mode: newly submitted
        /// (QuotesNew) or of the last 30 days (QuotesLast30Days).
        /// </summary>
        public bool CanAccessQuote(int iQuoteID, int iMode)
        {
            // Any other mode adds no condition, so any of the customer's quotes passes.
            return CanAccess(1, iQuoteID, iMode == SalesOrderListMode.QuotesNew ? " AND v.IsOpen = 1"
                : iMode == SalesOrderListMode.QuotesLast30Days ? " AND v.QDate >= DATEADD(dd, -30, GETDATE())" : "");
        }

        private static bool CanAccess(int iIsQuote, int iID, string sAnd)
        {
            // The view holds orders and quotes in one QuoteID column, told apart by IsQuote. In
            // master mode, documents of customers whose MasterCustomerID is the session's customer
            // also pass. Any count above 0 grants access.
            SQLString sql = new SQLString("v.IsQuote = [@IsQuote] AND v.QuoteID = [@ID] AND (v.CustomerID = [@CustomerID] OR ([@IsMasterMode] = 1 AND v.MasterCustomerID = [@CustomerID]))" + sAnd);
            sql.addInt("@IsQuote", iIsQuote);
            sql.addInt("@ID", iID);
            sql.addInt("@CustomerID", Environment.Session.CustomerID);
            sql.addBool("@IsMasterMode", Environment.Session.IsMasterMode);
            return Connection.GetSingleDBValueNZInt("COUNT(*)", "einfo_Sales_Documents v", sql.getSQLString()) > 0;
        }

        /// <summary>
        /// Loads the order or quote with its lines (an order also with its shipments and
        /// invoices); id 0: a new order to the session's customer, with its blanket PO.
        /// </summary>
        public void Load(int id, bool bIsQuote)
        {
            IsQuote = bIsQuote;
            // An existing document is read from the view. A new order reads the session customer
            // joined to its bill-to for the currency: customer 12 with BillToID 5 takes customer
            // 5's currency, and with a null BillToID it takes its own.
            SQLString sql = new SQLString(id > 0 ? "SELECT * FROM einfo_Sales_Documents WHERE IsQuote = [@IsQuote] AND QuoteID = [@ID]"
                : @"SELECT c.CustomerID AS ShipToID, c.CustomerNumber, c.CustomerName AS ShipToName, c.Address AS ShipToAddress, c.City AS ShipToCity, c.State AS ShipToState,
    c.Zip AS ShipToZip, c.Country AS ShipToCountry, b.CurrencyID FROM ARCustomers c JOIN ARCustomers b ON b.CustomerID = COALESCE(c.BillToID, c.CustomerID) WHERE c.CustomerID = [@ID]");
            sql.addBool("@IsQuote", bIsQuote);
            // For a new order @ID carries the session's customer, not a document.
            sql.addInt("@ID", id > 0 ? id : Environment.Session.CustomerID);
            if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
            {
                // The new-order query aliases CustomerID as ShipToID, so a new order ships to the
                // session's customer.
                ShipToID = rs.NZFieldValueID("ShipToID");
                ShipToCustomerNumber = rs.NZFieldValueString("CustomerNumber");
                ShipToName = rs.NZFieldValueString("ShipToName");
                ShipToAddress = rs.NZFieldValueString("ShipToAddress");
                ShipToCity = rs.NZFieldValueString("ShipToCity");
                ShipToState = rs.NZFieldValueString("ShipToState");
                ShipToZip = rs.NZFieldValueString("ShipToZip");
                ShipToCountry = rs.NZFieldValueString("ShipToCountry");
                CurrencyID = rs.NZFieldValueInt("CurrencyID");
                if (id > 0)
                {
                    SalesOrderID = id;
                    SalesOrderNumber = rs.NZFieldValueString("QuoteNumber");
                    SalesOrderDate = rs.NZFieldValueDateTime("QDate");
                    PONumber = rs.NZFieldValueString("PONumber");
                    SalesOrderTotal = rs.NZFieldValueDouble("QTotal");
                    // CustomerID stays null on a new order.
                    CustomerID = rs.NZFieldValueID("CustomerID");
                }
            }
            Connection.CloseResults(rs);
            if (id <= 0)
            {
                // A new order replaces any PONumber with the blanket PO and has no lines to read.
                PONumber = einfo.Sales.GetBlanketPO();
                return;
            }

            sql = new SQLString("SELECT * FROM einfo_Sales_DocumentLines WHERE IsQuote = [@IsQuote] AND DocumentID = [@ID] ORDER BY LineID");
            sql.addBool("@IsQuote", bIsQuote);
            sql.addInt("@ID", id);
            // LineNumber counts 1, 2, 3 by position in the result, not from LineID.
            Items.Clear();
            Connection.ExecuteSQLStringWithRs(sql, out rs);
            while (rs.HasMoreRecords())
            {
                Items.Add(new SalesOrderItem
                {
                    SalesOrderID = id, SalesOrderNumber = SalesOrderNumber, SalesOrderDate = SalesOrderDate, CurrencyID = CurrencyID,
                    LineNumber = (Items.Count + 1).ToString(), ItemID = rs.NZFieldValueID("ItemID"), ItemNumber = rs.NZFieldValueString("ItemNumber"),
                    ItemDescription = rs.NZFieldValueString("ItemDescription"), Quantity = rs.NZFieldValueDouble("Quantity"),
                    DisplayPrice = rs.NZFieldValueDouble("DisplayPrice"), DisplayAmount = rs.NZFieldValueDouble("DisplayAmount"),
                    BackOrdered = rs.NZFieldValueDouble("BackOrdered"), Canceled = rs.NZFieldValueDouble("Canceled"), Shipped = rs.NZFieldValueDouble("Shipped"),
                    EquipmentID = rs.NZFieldValueID("EquipmentID"), EquipmentNumber = rs.NZFieldValueString("EquipmentNumber")
                });
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
            if (bIsQuote)
            {
                // Quotes have no shipments or invoices, so loading stops after the lines.
                return;
            }

            // Shipments are tied to the order by SOID, the same ID that Load was given.
            sql = new SQLString("SELECT ShipmentID, ShipmentNumber, ShipDate, DeliveryDate FROM SOShipments WHERE SOID = [@ID] ORDER BY ShipDate, ShipmentID");
            sql.addInt("@ID", id);
            Connection.ExecuteSQLStringWithRs(sql, out rs);
            while (rs.HasMoreRecords())
            {
                Shipments.Add(new SalesOrderShipment { ShipmentID = rs.NZFieldValueID("ShipmentID"), ShipmentNumber = rs.NZFieldValueString("ShipmentNumber"),
                    ShipDate = rs.NZFieldValueDateTime("ShipDate"), DeliveryDate = rs.NZFieldValueDateTime("DeliveryDate"), SalesOrderNumber = SalesOrderNumber });
                rs.MoveNext();
            }
            Connection.CloseResults(rs);

            sql = new SQLString("SELECT InvoiceID, InvoiceNumber, InvoiceDate, DueDate, InvoiceTotal, CurrencyID, PONumber FROM ARInvoices WHERE SOID = [@ID] ORDER BY InvoiceDate, InvoiceID");
            sql.addInt("@ID", id);
            Connection.ExecuteSQLStringWithRs(sql, out rs);
            while (rs.HasMoreRecords())
            {
                Invoices.Add(new SalesOrderInvoice { InvoiceID = rs.NZFieldValueID("InvoiceID"), InvoiceNumber = rs.NZFieldValueString("InvoiceNumber"),
                    InvoiceDate = rs.NZFieldValueDateTime("InvoiceDate"), DueDate = rs.NZFieldValueDateTime("DueDate"), Total = rs.NZFieldValueDouble("InvoiceTotal"),
                    CurrencyID = rs.NZFieldValueInt("CurrencyID"), PONumber = rs.NZFieldValueString("PONumber") });
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Submits the order of the session's customer and contact: a quote shipping to the
        /// customer or one of its locations, in the currency of the ship-to's bill-to, its lines at
        /// the customer's prices. Gives the quote's number; the order is loaded again from what
        /// was saved.
        /// </summary>
        public string Save()
        {
            // ShipToID 0 means the session's customer.
            int iShipToID = ShipToID > 0 ? ShipToID : Environment.Session.CustomerID;
            // The ship-to must be the session's customer itself or a customer whose
            // MasterCustomerID is the session's customer. With session 100, ship-to 205 under
            // master 100 passes, while 300 under 150 throws before any write.
            SQLString sql = new SQLString("CustomerID = [@ShipToID] AND [@CustomerID] IN (CustomerID, MasterCustomerID)");
            sql.addInt("@ShipToID", iShipToID);
            sql.addInt("@CustomerID", Environment.Session.CustomerID);
            if (Connection.GetSingleDBValueNZInt("COUNT(*)", "ARCustomers", sql.getSQLString()) == 0)
            {
                throw new ApplicationException("The order can't ship to customer " + iShipToID + ".");
            }
            bool bStarted = false;
            // bStarted, set by BeginTrans, is passed on to CommitTrans and RollbackTrans.
            Connection.BeginTrans("SalesOrderSave", ref bStarted);
            try
            {
                // The counter gives the quote's ID, and its text becomes the quote number.
                int iQuoteID = einfo.Utils.GetCounter("SOQuotes", "QuoteID");
                // The INSERT takes the ship-to's customer ID and its bill-to's currency from
                // ARCustomers rather than from this object.
                sql = new SQLString(@"INSERT INTO SOQuotes (QuoteID, QuoteNumber, CustomerID, ShipToID, ContactID, Date, PONumber, CurrencyID)
SELECT [@QuoteID], [@QuoteNumber], [@CustomerID], c.CustomerID, [@ContactID], GETDATE(), [@PONumber], b.CurrencyID
FROM ARCustomers c JOIN ARCustomers b ON b.CustomerID = COALESCE(c.BillToID, c.CustomerID) WHERE c.CustomerID = [@ShipToID]");
                sql.addInt("@QuoteID", iQuoteID);
                sql.addString("@QuoteNumber", iQuoteID.ToString());
                sql.addInt("@CustomerID", Environment.Session.CustomerID);
                sql.addInt("@ShipToID", iShipToID);
                sql.addInt("@ContactID", Environment.Session.ContactID);
                // A null PONumber is saved as empty.
                sql.addString("@PONumber", PONumber ?? "");
                Connection.ExecuteSQLString(sql);
                foreach (SalesOrderItem item in Items)
                {
                    // Pricing gets the quantity cut to an int, so 2.5 is priced as 2 while 2.5 is
                    // stored. DisplayPrice, as the call leaves it, is what gets saved.
                    item.RecalcItemPrice(item.ItemID, (int)item.Quantity);
                    sql = new SQLString("INSERT INTO SOQuoteDetails (QuoteID, ItemID, EquipmentID, Quantity, Price) VALUES ([@QuoteID], [@ItemID], [@EquipmentID], [@Quantity], [@Price])");
                    sql.addInt("@QuoteID", iQuoteID);
                    sql.addInt("@ItemID", item.ItemID);
                    sql.addID("@EquipmentID", item.EquipmentID);
                    // The invariant culture keeps the decimal point as ".", so 2.5 is written as
                    // "2.5" whatever the culture of the request.
                    sql.addPreparedString("@Quantity", item.Quantity.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    sql.addPreparedString("@Price", item.DisplayPrice.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    Connection.ExecuteSQLString(sql);
                }
                Connection.CommitTrans("SalesOrderSave", ref bStarted);
                // Reloads as a quote, so IsQuote becomes true, SalesOrderID becomes the quote's
                // ID, and Items and SalesOrderNumber come back as saved.
                Load(iQuoteID, true);
            }
            catch
            {
                Connection.RollbackTrans("SalesOrderSave", bStarted);
                throw;
            }
            return SalesOrderNumber;
        }
    }
}
