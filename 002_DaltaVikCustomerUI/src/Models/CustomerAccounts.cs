/*
 * Builds the data behind customer account pages: a paged invoice list, a paged aging report with
 * bucket totals, and paged payment history for one month. Each Load first runs the ACCOUNTS access
 * check, which also yields the customer ID, and returns with nothing loaded if the check fails. It
 * then calls a paging stored procedure with the customer ID, current page and page size, copies
 * the @TotalCount output parameter into PageInfo.TotalItems, and turns each result row into an
 * item. Invoice and aging rows get a display status worked out from the payment ID, the scheduled
 * flag and the amount still due.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using System.Data;
using DaltaVik.CustomerUI.HtmlHelpers;



using System.Transactions;
using DaltaVik.CustomerUI.Resources;
using DaltaVik.CustomerUI.Domain;
using Globals;
using einfo;

using DaltaVik.CustomerUI.Controllers;




namespace DaltaVik.CustomerUI.Models
{
    public class AccountSummaryAndInvoicesValues
    {
        public string AccountStatus = "";
        public string CurrentBalance = "";
        public string CreditLimit = "";
        public string Invoices = "";
        public string InvoiceHistory = ""; 
        public bool HasUnscheduledInvoices = false;
        public bool HasVaultProvider = false;
    }

    public class AccountPaymentUsersValues
    {
        public string PaymentMethods = "";
        public string Users = "";



    }


    /// <summary>
    /// One row of the invoice list. An ID of 0 or a date of DateTime.MinValue is what a field holds
    /// when nothing was set.
    /// </summary>
    public class InvoiceItem
    {
        public int InvoiceID = 0;
        public string InvoiceNumber = "";
        public string InvoiceType = "";
        public int DocQInvoiceType = 0;
        public string PONumber = "";
        public DateTime InvoiceDate = DateTime.MinValue;
        public DateTime InvoiceDueDate = DateTime.MinValue;
        public double InvoiceTotal = 0;
        public double InvoiceDue = 0;
        public string InvoiceStatus = "";
        public int PaymentID = 0;
        public DateTime PaymentDate = DateTime.MinValue;
        public bool Scheduled = false;
        public bool Editable = false;
        public bool IsPayable = false;
    }


    public class InvoiceItemList
    {
        public InvoiceItemList() 
        {
        }

        public HtmlHelpers.PageInfo PageInfo = new HtmlHelpers.PageInfo();
        public string ListTitle = "";
        public string SearchText = "";
        public List<InvoiceItem> Invoices = new List<InvoiceItem>();

        public void Load(int mode)
        {

            int custID, masterCustomerID, features;

            // When the check fails, Invoices stays empty and PageInfo is left untouched, so the
            // page renders an empty list rather than an error.
            if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS, out custID, out masterCustomerID, out features))
            {
                return;
            }

            Results res;
            Command ds = new Command();
            // The 5 equals the number of parameters added below.
            ds.SetProcedure("einfo_Account_GetInvoiceList_Paging", 5);
            ds.AddInt("@CustomerID", custID);
            ds.AddBool("@AllInvoices", mode == InvoiceListMode.All);
            ds.AddInt("@CurPage", PageInfo.CurrentPage);
            ds.AddInt("@PageSize", PageInfo.ItemsPerPage);
            // @TotalCount is an output parameter; the current TotalItems is only its starting
            // value and is replaced by the value read back after execution.
            ds.AddInt("@TotalCount", PageInfo.TotalItems, Command.ParameterDirection.OUT);
            // If execution fails, no rows are added and TotalItems keeps its previous value.
            if (DG.DB.Connection.ExecuteCommandWithRs(ds, out res))
            {
                PageInfo.TotalItems = ds.NZParameterInt("@TotalCount");
                while (res.HasMoreRecords())
                {
                    InvoiceItem item = new InvoiceItem();

                    item.InvoiceID = res.NZFieldValueID("InvoiceID");
                    item.InvoiceNumber = res.NZFieldValueString("InvoiceNumber");
                    item.InvoiceType = res.NZFieldValueString("TransactionType");
                    item.DocQInvoiceType = res.NZFieldValueInt("DocQInvoiceType");

                    item.PONumber = res.NZFieldValueString("PONumber");
                    item.InvoiceDate = res.NZFieldValueDateTime("InvoiceDate");
                    item.InvoiceDueDate = res.NZFieldValueDateTime("DueDate");
                    item.InvoiceTotal = res.NZFieldValueDouble("InvoiceTotal");
                    item.InvoiceDue = res.NZFieldValueDouble("Due");
                    item.Scheduled = res.NZFieldValueInt("Scheduled") == 1;
                    item.PaymentDate = res.NZFieldValueDateTime("PaymentDate");
                    item.PaymentID = res.NZFieldValueID("PaymentID");

                    // The order of checks matters, and due amounts are compared to exactly 0.
                    // Examples: PaymentID 0, Due 50 gives Unpaid. PaymentID 12, Scheduled, Due 50
                    // gives an editable "Scheduled - date". Due 0 gives Paid whatever the payment
                    // ID. PaymentID 12, not scheduled, Due 50 falls to the last branch: the same
                    // "Scheduled - date" text, but not editable.
                    if (item.PaymentID <= 0 && item.InvoiceDue != 0)
                        item.InvoiceStatus = ResStrings.UNPAID;
                    else if (item.Scheduled && item.InvoiceDue != 0)
                    {
                        item.Editable = true;
                        item.InvoiceStatus = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(item.PaymentDate, false);
                    }
                    else if (item.InvoiceDue == 0)
                    {
                        item.InvoiceStatus = ResStrings.PAID;
                    }
                    else
                    {
                        item.InvoiceStatus = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(item.PaymentDate, false);
                    }

                    Invoices.Add(item);
                    // Advance only after every field is read; the loop stops once HasMoreRecords
                    // reports no row.
                    res.MoveNext();
                }



            }
        }
    }

    public class AccountHistoryItem
    {
        public int Month = 0;
        public int Year = 0;
        public string MonthName = "";
        public double Purchases = 0;
        public double Payments = 0;
    }
    public class AccountHistoryList
    {
        public List<AccountHistoryItem> AccountHistoryRow = new List<AccountHistoryItem>();
    }
    /// <summary>
    /// One document in the aging report. Load puts its balance into exactly one bucket field,
    /// chosen by age, and also into TotalDue.
    /// </summary>
    public class AccountAgingItem
    {
        public int InvoiceID = 0;
        public string Number = "";
        public string Type = "";
        public int DocQInvoiceType = 0;
        public string Status = "";
        public DateTime Date = DateTime.MinValue;
        public DateTime DueDate = DateTime.MinValue;
        public double Current = 0;
        public double PD_1_30 = 0;
        public double PD_31_60 = 0;
        public double PD_61_90 = 0;
        public double PD_91 = 0;
        public double TotalDue = 0;

        public string PONumber = "";
        public int PaymentID = 0;
        public bool Editable =false;
     
    }

    /// <summary>
    /// Holds the customer-level bucket totals from the first result set, plus the per-document rows
    /// from the second.
    /// </summary>
    public class AccountAgingList
    {
        public List<AccountAgingItem> AccountAgingRow = new List<AccountAgingItem>();
        public HtmlHelpers.PageInfo PageInfo = new HtmlHelpers.PageInfo();

        public double Current = 0;
        public double PD_1_30 = 0;
        public double PD_31_60 = 0;
        public double PD_61_90 = 0;
        public double PD_91 = 0;
        public double AgingTotal = 0;
        public bool IncludeTopSummary = false;

        /// <summary>
        /// Expects two result sets from Web_ARAging_Paging: a single summary row, then the document
        /// rows for the requested page.
        /// </summary>
        public void Load()
        {
            int custID, masterCustomerID, features;

            if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS, out custID, out masterCustomerID, out features))
            {
                return;
            }

            Command cmd1 = new Command();
            cmd1.SetProcedure("Web_ARAging_Paging");
            cmd1.AddInt("@CustomerID",custID);
            cmd1.AddInt("@CurPage", PageInfo.CurrentPage);
            cmd1.AddInt("@PageSize", PageInfo.ItemsPerPage);
            cmd1.AddInt("@TotalCount", PageInfo.TotalItems, Command.ParameterDirection.OUT);
            DG.DB.Results result;
            DG.DB.Connection.ExecuteCommandWithRs(cmd1, out result);
            // The total count is read straight after execution, before either result set is
            // walked.
            PageInfo.TotalItems = cmd1.NZParameterInt("@TotalCount");

            // The totals are set only when a summary row exists; otherwise they stay 0. AgingTotal
            // is the sum of the five buckets, for example 100 + 50 + 0 + 25 + 10 = 185.
            if ( result.HasMoreRecords() )
            {
                Current =result.NZFieldValueDouble("AgeCurrent");
                PD_1_30 =result.NZFieldValueDouble("Age1to30");
                PD_31_60 =result.NZFieldValueDouble("Age31to60");
                PD_61_90 =result.NZFieldValueDouble("Age61to90");
                PD_91 =result.NZFieldValueDouble("AgeOver90");
                AgingTotal = Current + PD_1_30 + PD_31_60 + PD_61_90 + PD_91;
            }

            // Moves to the document rows. IncludeTopSummary becomes true only when there are more
            // than 20 of them: 21 rows gives true, 20 gives false.
            result.NextResults();
            IncludeTopSummary = result.RecordCount() > 20;

            while (result.HasMoreRecords())
            {

                AccountAgingItem item = new AccountAgingItem();
                item.InvoiceID = result.NZFieldValueID("InvoiceID");
                item.DocQInvoiceType = result.NZFieldValueInt("DocQInvoiceType");
                item.Number = result.NZFieldValueString("DocNo");
                string type = result.NZFieldValueString("Type");
                // The type is chosen by the first letter of the code, compared case-sensitively:
                // "R" gives payment, "I" gives invoice, and anything else, including an empty
                // code, gives other.
                if (type.StartsWith("R"))
                {
                    item.Type = ResStrings.PAYMENT;
                }
                else if (type.StartsWith("I"))
                {
                    item.Type = ResStrings.INVOICE;
                }
                else
                {
                    item.Type = ResStrings.OTHER;
                }

                item.Date = result.NZFieldValueDateTime("DocDate");
                item.DueDate = result.NZFieldValueDateTime("DocDueDate");
                item.PONumber = result.NZFieldValueString("ExtRef");
                int Age = result.NZFieldValueInt("Age");

                // Buckets by Age: below 1 (including negatives) is current, 1 to 30, 31 to 60, 61
                // to 90, and 91 or more. For example, Age 45 places DocBalance in PD_31_60.
                if (Age < 1)
                {
                    item.Current = result.NZFieldValueDouble("DocBalance");
                }
                else if (Age < 31)
                {
                    item.PD_1_30 = result.NZFieldValueDouble("DocBalance");
                }
                else if (Age < 61)
                {
                    item.PD_31_60 = result.NZFieldValueDouble("DocBalance");
                }
                else if (Age < 91)
                {
                    item.PD_61_90 = result.NZFieldValueDouble("DocBalance");
                }
                else
                {
                    item.PD_91 = result.NZFieldValueDouble("DocBalance");
                }
                // TotalDue always gets the full balance, so for each item the bucket fields add up
                // to TotalDue.
                item.TotalDue = result.NZFieldValueDouble("DocBalance");
                item.PaymentID = result.NZFieldValueID("PaymentID");
                DateTime PaymentDate = result.NZFieldValueDateTime("PaymentDate");
                bool Scheduled = result.NZFieldValueInt("Scheduled") == 1;

                // "R" rows are marked unapplied before any payment check. Other rows with no
                // payment are unpaid, and scheduled ones are editable. Unlike the invoice list,
                // this report has no Paid status.
                if (type.StartsWith("R"))
                {
                    item.Status = ResStrings.UNAPPLIED;
                }
                else if (item.PaymentID <= 0)
                {
                    item.Status = ResStrings.UNPAID;
                }
                else if ( Scheduled )
                {
                    item.Status = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(PaymentDate, false);
                    item.Editable = true;
                }
                else
                {
                    item.Status = ResStrings.SCHEDULED + " - " + DGUtils.FormatValue(PaymentDate, false);
                }



                AccountAgingRow.Add(item);
                result.MoveNext();
            }
        }
    }

    /// <summary>
    /// Numeric codes for payment kinds, 1 to 5, held as static int fields.
    /// </summary>
    public struct PaymentType
    {
        public static int Check = 1;
        public static int CreditCard = 2;
        public static int EFT = 3;
        public static int Cash = 4;
        public static int Other = 5;


    }
    /// <summary>
    /// Paged list of the customer's payments for one month, filled by Load.
    /// </summary>
    public class Payments
    {
        public List<Payment> PaymentList = new List<Payment>();
        public HtmlHelpers.PageInfo PageInfo = new HtmlHelpers.PageInfo();


        /// <summary>
        /// Computes the month that follows the requested one. Month 5 of 2020 gives month 6 of
        /// 2020; month 12 gives month 1 of the next year. PageInfo takes curPage and pageSize
        /// before the access check, so it reflects the request even when nothing loads.
        /// </summary>
        public void Load(int month, int year, int curPage, int pageSize)
        {
            int nextMonth = (month % 12) + 1;
            int nextYear = year;
            PageInfo.ItemsPerPage = pageSize ;
            PageInfo.CurrentPage = curPage;

            int custID, masterCustomerID, features;
            if (month == 12)
                nextYear = year + 1;

            Command cmd1 = new Command();
            if (!DGUtils.SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures.ACCOUNTS, out custID, out masterCustomerID, out features))
            {
                return;
            }

            // The 8 equals the number of parameters added below; @TotalCount is the output read
            // back after execution.
            cmd1.SetProcedure("einfo_Account_GetAccountHistoryListPay_Paging", 8);
            cmd1.AddInt("@CustomerID", custID);
            cmd1.AddInt("@Year", year);
            cmd1.AddInt("@Month", month);
            cmd1.AddInt("@NextYear", nextYear);
            cmd1.AddInt("@NextMonth", nextMonth);
            cmd1.AddInt("@CurPage", PageInfo.CurrentPage);
            cmd1.AddInt("@PageSize", PageInfo.ItemsPerPage);
            cmd1.AddInt("@TotalCount", PageInfo.TotalItems, Command.ParameterDirection.OUT);

            Results res;
            DG.DB.Connection.ExecuteCommandWithRs(cmd1, out res);
            PageInfo.TotalItems = cmd1.NZParameterInt("@TotalCount");

             while (res.HasMoreRecords())
            {
                Payment item = new Payment();
                // Payment rows come from receipt columns, so PaymentID holds the ReceiptID value.
                item.PaymentID = res.NZFieldValueID("ReceiptID");
                item.PaymentNumber = res.NZFieldValueString("ReceiptNumber");
                item.PaymentDate = res.NZFieldValueDateTime("ReceiptDate");
                // The raw Method column is passed through Payment.GetMethodString to get the text
                // stored on the item.
                item.PaymentMethod = Payment.GetMethodString(res.NZFieldValueString("Method"));
                item.PaymentTotal = res.NZFieldValueDouble("ReceiptAmount");

                PaymentList.Add(item);
                res.MoveNext();
            }
        }
        }
}
