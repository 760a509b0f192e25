/*
 * Loads one invoice header and its lines for the portal, but only when the invoice belongs to the
 * session's customer. The header query filters on both IDs, and a missing row throws before
 * anything is set. Only after that check are the lines read, in InvoiceDetailID order, into Lines.
 */
using System;
using System.Collections.Generic;
using DG.DB;

namespace DaltaVik.CustomerUI.Models
{
    public class InvoiceLine
    {
        public string ItemNumber = "";
        public string Description = "";
        public double Quantity = 0;
        public double Price = 0;
        /// <summary>
        /// As stored on the invoice line, not recomputed from Quantity and Price.
        /// </summary>
        public double Amount = 0;
    }

    /// <summary>
    /// One of the session customer's invoices with its lines.
    /// </summary>
    public class Invoice : InvoiceItem
    {
        public List<InvoiceLine> Lines = new List<InvoiceLine>();

        /// <summary>
        /// Throws ApplicationException when the invoice is not the session customer's.
        /// </summary>
        public void Load(int id)
        {
            // The CustomerID condition limits the row to the session customer's own invoice.
            SQLString sql = new SQLString("SELECT i.InvoiceID, i.InvoiceNumber, i.TransactionType, i.DocQInvoiceType, i.PONumber, i.InvoiceDate, i.DueDate, i.InvoiceTotal, i.Balance "
                + "FROM ARInvoices i WHERE i.InvoiceID = [@InvoiceID] AND i.CustomerID = [@CustomerID]");
            sql.addInt("@InvoiceID", id);
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            Results res;
            // When the query yields no row, the method throws before any header field is set.
            if (!Connection.ExecuteSQLStringWithRs(sql, out res))
            {
                throw new ApplicationException("The invoice is not the customer's.");
            }
            InvoiceID = res.NZFieldValueID("InvoiceID");
            InvoiceNumber = res.NZFieldValueString("InvoiceNumber");
            // The invoice's TransactionType becomes InvoiceType.
            InvoiceType = res.NZFieldValueString("TransactionType");
            DocQInvoiceType = res.NZFieldValueInt("DocQInvoiceType");
            PONumber = res.NZFieldValueString("PONumber");
            InvoiceDate = res.NZFieldValueDateTime("InvoiceDate");
            InvoiceDueDate = res.NZFieldValueDateTime("DueDate");
            InvoiceTotal = res.NZFieldValueDouble("InvoiceTotal");
            // Balance, the amount still owed, becomes InvoiceDue.
            InvoiceDue = res.NZFieldValueDouble("Balance");
            Connection.CloseResults(res);

            // The lines are selected by invoice ID alone, so the header check above is what limits
            // them to the customer. Lines is not cleared first, so a second Load appends.
            sql = new SQLString("SELECT d.ItemNumber, d.Description, d.Quantity, d.Price, d.Amount FROM ARInvoiceDetails d WHERE d.InvoiceID = [@InvoiceID] ORDER BY d.InvoiceDetailID");
            sql.addInt("@InvoiceID", id);
            Connection.ExecuteSQLStringWithRs(sql, out res);
            while (res.HasMoreRecords())
            {
                Lines.Add(new InvoiceLine { ItemNumber = res.NZFieldValueString("ItemNumber"), Description = res.NZFieldValueString("Description"),
                    Quantity = res.NZFieldValueDouble("Quantity"), Price = res.NZFieldValueDouble("Price"), Amount = res.NZFieldValueDouble("Amount") });
                res.MoveNext();
            }
            Connection.CloseResults(res);
        }
    }
}
