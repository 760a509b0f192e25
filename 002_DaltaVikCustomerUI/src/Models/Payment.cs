using System;
using System.Collections.Generic;
using DG.DB;
using DaltaVik.CustomerUI.Resources;

namespace DaltaVik.CustomerUI.Models
{
    /// <summary>
    /// The invoices a payment page asks for (the aging and invoice lists post them).
    /// </summary>
    public class InvoiceRequest
    {
        public int[] InvoiceIds { get; set; }
        public int AccID { get; set; }
    }

    public class PaymentInvoice
    {
        public int InvoiceID = 0;
        public string InvoiceNumber = "";
        public DateTime DueDate = DateTime.MinValue;
        public double DueAmount = 0;
    }

    /// <summary>
    /// A payment: one the customer schedules on the portal for its invoices (WebPayments), or a
    /// receipt of its payment history (ARReceipts).
    /// </summary>
    public class Payment
    {
        public HtmlHelpers.PageInfo PageInfo = new HtmlHelpers.PageInfo();
        public List<PaymentInvoice> Invoices = new List<PaymentInvoice>();

        public int PaymentID { get; set; }
        public string PaymentNumber { get; set; } = "";
        public DateTime PaymentDate { get; set; } = DateTime.MinValue;
        public string PaymentMethod { get; set; } = "";
        public int PaymentMethodID { get; set; }
        public double PaymentTotal { get; set; }

        /// <summary>
        /// The paid invoices' IDs, comma-separated.
        /// </summary>
        public string InvoiceIDs { get; set; } = "";
        public int CustomerID { get; set; }

        /// <summary>
        /// The display name of a receipt's method (a PaymentType code).
        /// </summary>
        public static string GetMethodString(string sMethod)
        {
            int iMethod;
            int.TryParse(sMethod, out iMethod);
            if (iMethod == PaymentType.Check)
                return ResStrings.CHECK;
            if (iMethod == PaymentType.CreditCard)
                return ResStrings.CREDIT_CARD;
            if (iMethod == PaymentType.EFT)
                return ResStrings.EFT;
            if (iMethod == PaymentType.Cash)
                return ResStrings.CASH;
            return ResStrings.OTHER;
        }

        /// <summary>
        /// Loads a receipt of the session customer; throws ApplicationException for another's.
        /// </summary>
        public void Load(int id)
        {
            SQLString sql = new SQLString("SELECT r.ReceiptID, r.CustomerID, r.ReceiptNumber, r.ReceiptDate, r.Method, r.ReceiptAmount FROM ARReceipts r "
                + "WHERE r.ReceiptID = [@ReceiptID] AND r.CustomerID = [@CustomerID]");
            sql.addInt("@ReceiptID", id);
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            Results res;
            if (!Connection.ExecuteSQLStringWithRs(sql, out res))
            {
                throw new ApplicationException("The payment is not the customer's.");
            }
            PaymentID = res.NZFieldValueID("ReceiptID");
            CustomerID = res.NZFieldValueID("CustomerID");
            PaymentNumber = res.NZFieldValueString("ReceiptNumber");
            PaymentDate = res.NZFieldValueDateTime("ReceiptDate");
            PaymentMethod = GetMethodString(res.NZFieldValueString("Method"));
            PaymentTotal = res.NZFieldValueDouble("ReceiptAmount");
            Connection.CloseResults(res);
        }

        /// <summary>
        /// Loads a payment scheduled on the portal with its invoices, whoever's it is (the caller
        /// compares CustomerID); the total is what the invoices still owe.
        /// </summary>
        public void LoadScheduled(int id)
        {
            SQLString sql = new SQLString("SELECT p.PaymentID, p.CustomerID, p.PaymentMethodID, p.PaymentDate FROM WebPayments p WHERE p.PaymentID = [@PaymentID]");
            sql.addInt("@PaymentID", id);
            Results res;
            if (!Connection.ExecuteSQLStringWithRs(sql, out res))
            {
                throw new ApplicationException("There is no such payment.");
            }
            PaymentID = res.NZFieldValueID("PaymentID");
            CustomerID = res.NZFieldValueID("CustomerID");
            PaymentMethodID = res.NZFieldValueID("PaymentMethodID");
            PaymentDate = res.NZFieldValueDateTime("PaymentDate");
            Connection.CloseResults(res);

            sql = new SQLString("SELECT i.InvoiceID, i.InvoiceNumber, i.DueDate, i.Balance FROM WebPaymentInvoices pi INNER JOIN ARInvoices i ON i.InvoiceID = pi.InvoiceID "
                + "WHERE pi.PaymentID = [@PaymentID] ORDER BY i.InvoiceID");
            sql.addInt("@PaymentID", id);
            Connection.ExecuteSQLStringWithRs(sql, out res);
            List<string> ids = new List<string>();
            while (res.HasMoreRecords())
            {
                PaymentInvoice invoice = new PaymentInvoice { InvoiceID = res.NZFieldValueID("InvoiceID"), InvoiceNumber = res.NZFieldValueString("InvoiceNumber"),
                    DueDate = res.NZFieldValueDateTime("DueDate"), DueAmount = res.NZFieldValueDouble("Balance") };
                Invoices.Add(invoice);
                ids.Add(invoice.InvoiceID.ToString());
                PaymentTotal += invoice.DueAmount;
                res.MoveNext();
            }
            Connection.CloseResults(res);
            InvoiceIDs = string.Join(",", ids);
            PageInfo.TotalItems = Invoices.Count;
        }

        /// <summary>
        /// Cancels a payment the session customer has scheduled (none for an ID of 0); throws
        /// ApplicationException when it is another's or has been charged.
        /// </summary>
        public void CancelScheduled(int id)
        {
            if (id <= 0)
            {
                return;
            }
            SQLString sql = new SQLString("DELETE FROM WebPayments WHERE PaymentID = [@PaymentID] AND CustomerID = [@CustomerID] AND Scheduled = 1");
            sql.addInt("@PaymentID", id);
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            if (Connection.ExecuteSQLString(sql) == 0)
            {
                throw new ApplicationException("The payment can't be canceled.");
            }
            sql = new SQLString("DELETE FROM WebPaymentInvoices WHERE PaymentID = [@PaymentID]");
            sql.addInt("@PaymentID", id);
            Connection.ExecuteSQLString(sql);
        }
    }
}
