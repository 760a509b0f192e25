/*
 * Exercises the customer portal's account features against a test database. Each test seeds its
 * own customers, a signed-in contact and invoices through Seed and Invoice. It then calls the
 * portal models and the stored procedures they call, and asserts on rows and totals. Page and
 * Column read paged procedure results the way the models do, and Status reduces one invoice's list
 * row to the three values that decide its label. The card-vault test drives real HTTP round trips:
 * AnswerFromVault swaps HttpContext.Current for the vault's redirect back while keeping the
 * session, and VaultAccepts makes the vault approve. Seed must run first, because the Customer and
 * Payment calls act for the signed-in customer.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.SessionState;
using DaltaVik.CustomerUI.Controllers;
using DaltaVik.CustomerUI.Models;
using DG.CCP;
using DG.DB;
using einfo;
using Xunit;
using Session = Globals.Environment.Session;
using Settings = Globals.Configuration.Settings;

namespace Enterprise.Tests
{
    /// <summary>
    /// Portal account (P5-P8): invoices, payments, history and aging, payment methods and the card
    /// vault, behind the licence. Each test owns the IDs b .. b+99 (b from 40000 up): customer
    /// b+1 (signed in as contact b+10), another customer b+2.
    /// </summary>
    public class AccountTests
    {
        private static void Seed(int b)
        {
            new PortalRequest();
            TestDb.Exec($"INSERT INTO ARCustomers (CustomerID, CustomerNumber, CustomerName) VALUES ({b + 1}, 'A{b + 1}', 'Account {b + 1}'), ({b + 2}, 'A{b + 2}', 'Other {b + 2}')");
            TestDb.Exec($"INSERT INTO WebARCustomerFeatures (CustomerID, Features) VALUES ({b + 1}, 511)");
            TestDb.Exec($"INSERT INTO CMContacts (ContactID, FirstName, LastName, Email, Active) VALUES ({b + 10}, 'F', 'L', 'c{b + 10}@account.test', 1)");
            TestDb.Exec($"INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures) VALUES ({b + 1}, {b + 10}, 16)");
            // The empty string is passed as the old password of a contact that has none yet; this
            // must succeed or the sign-in that follows fails.
            Assert.True(Contact.ChangePassword(b + 10, "", "Str0ng!Passw0rd", true, out string sError));
            Assert.Equal(Contact.LoginResult.Active, Contact.Login($"c{b + 10}@account.test", "Str0ng!Passw0rd"));
        }

        /// <summary>
        /// An invoice of the customer, dated and due so many days from today.
        /// </summary>
        private static void Invoice(int id, int iCustomerID, int iDated, int iDue, double dTotal, double dBalance, string sPO = null)
        {
            // Dates are computed by the database from CURDATE. So Invoice(40001, 40001, -5, 25,
            // ...) is dated five days ago and due in 25 days whenever the test runs. A null PO
            // becomes SQL NULL, and any other value is quoted as text.
            TestDb.Exec($"INSERT INTO ARInvoices (InvoiceID, InvoiceNumber, CustomerID, InvoiceDate, DueDate, InvoiceTotal, Balance, PONumber) VALUES ({id}, 'INV{id}', {iCustomerID}, "
                + $"CURDATE() + INTERVAL {iDated} DAY, CURDATE() + INTERVAL {iDue} DAY, {dTotal}, {dBalance}, {(sPO == null ? "NULL" : "'" + sPO + "'")})");
        }

        /// <summary>
        /// A paged procedure called as the models call it; the page's rows and @TotalCount.
        /// </summary>
        private static Results Page(string sProc, out int iTotal, params object[] args)
        {
            // Arguments come in name/value pairs. A bool value is bound with AddBool and anything
            // else is cast to int, so a value of another type throws InvalidCastException.
            // @TotalCount is an output read only after the call, giving the full row count while
            // rs holds one page. For example, two invoices with page size 10 give iTotal 2.
            Command cmd = new Command();
            cmd.SetProcedure(sProc);
            for (int i = 0; i < args.Length; i += 2)
            {
                if (args[i + 1] is bool b)
                    cmd.AddBool((string)args[i], b);
                else
                    cmd.AddInt((string)args[i], (int)args[i + 1]);
            }
            cmd.AddInt("@TotalCount", 0, Command.ParameterDirection.OUT);
            Connection.ExecuteCommandWithRs(cmd, out Results rs);
            iTotal = cmd.NZParameterInt("@TotalCount");
            return rs;
        }

        /// <summary>
        /// Reads one value per row for RecordCount rows, advancing after each, then rewinds with
        /// MoveFirst. Callers can therefore go on reading the first row's fields, as the PONumber
        /// check after the first list does.
        /// </summary>
        private static T[] Column<T>(Results rs, Func<Results, T> read)
        {
            T[] values = new T[rs.RecordCount()];
            for (int i = 0; i < values.Length; i++, rs.MoveNext())
                values[i] = read(rs);
            rs.MoveFirst();
            return values;
        }

        /// <summary>
        /// The invoice's PaymentID, Scheduled and Due in the invoice list, which decide its status
        /// label (no payment and due: unpaid; scheduled and due: scheduled, editable; due 0: paid).
        /// </summary>
        private static double[] Status(int b, int iInvoiceID)
        {
            // Lists all of customer b+1's invoices on one page of 100 and walks forward to the
            // wanted row. An open invoice with balance 100 and no payment yields {0, 0, 100}; one
            // scheduled for payment yields {PaymentID, 1, 100}.
            Results rs = Page("einfo_Account_GetInvoiceList_Paging", out int iTotal, "@CustomerID", b + 1, "@AllInvoices", true, "@CurPage", 1, "@PageSize", 100);
            while (rs.NZFieldValueID("InvoiceID") != iInvoiceID)
                rs.MoveNext();
            return new double[] { rs.NZFieldValueID("PaymentID"), rs.NZFieldValueInt("Scheduled"), rs.NZFieldValueDouble("Due") };
        }

        [Fact]
        public void InvoicesAreListedByModeAndSearchShownAndEmailed()
        {
            // Customer 40001 has open invoice 40001 and paid invoice 40002 (balance 0). Invoice
            // 40003 belongs to customer 40002 and must never appear in 40001's results.
            Seed(40000);
            Invoice(40001, 40001, -5, 25, 100, 100, "PO-40001");
            Invoice(40002, 40001, -60, -30, 70, 0);
            Invoice(40003, 40002, -5, 25, 10, 10);
            TestDb.Exec("INSERT INTO ARInvoiceDetails (InvoiceDetailID, InvoiceID, ItemNumber, Description, Quantity, Price, Amount) VALUES (40001, 40001, 'T1', 'Toner', 2, 30, 60), (40002, 40001, 'D1', 'Drum', 1, 40, 40)");

            InvoiceItemList list = new InvoiceItemList();
            list.Load(1);
            Assert.Empty(list.Invoices);  // the licence refuses; past it the model sends:
            // The procedure is called directly. With AllInvoices true, both of 40001's invoices
            // come back and the total is 2; the other customer's 40003 is excluded.
            Results rs = Page("einfo_Account_GetInvoiceList_Paging", out int iTotal, "@CustomerID", 40001, "@AllInvoices", true, "@CurPage", 1, "@PageSize", 10);
            Assert.Equal(new[] { 40001, 40002 }, Column(rs, r => r.NZFieldValueID("InvoiceID")));
            Assert.Equal(2, iTotal);
            Assert.Equal(new[] { "Invoice", "PO-40001" }, new[] { rs.NZFieldValueString("TransactionType"), rs.NZFieldValueString("PONumber") });
            // With AllInvoices false, only the invoice still carrying a balance is listed, so the
            // total drops to 1.
            rs = Page("einfo_Account_GetInvoiceList_Paging", out iTotal, "@CustomerID", 40001, "@AllInvoices", false, "@CurPage", 1, "@PageSize", 10);
            Assert.Equal(new[] { 40001, 1 }, new[] { rs.NZFieldValueID("InvoiceID"), iTotal });
            // The unpaid invoice reads no payment, not scheduled, 100 due; the paid one has
            // nothing due, which is what marks it paid.
            Assert.Equal(new double[] { 0, 0, 100 }, Status(40000, 40001));
            Assert.Equal(new double[] { 0, 0, 0 }, Status(40000, 40002));

            // The search text is passed with its wildcards already added, and it matches only
            // invoice 40001 among this customer's invoices.
            SQLString sql = new SQLString("EXEC einfo_Account_GetInvoiceList_Find [@CustomerID], [@SearchText]");
            sql.addInt("@CustomerID", 40001);
            sql.addString("@SearchText", "%40001%");
            Connection.ExecuteSQLStringWithRs(sql, out rs);
            Assert.Equal(new[] { 40001 }, Column(rs, r => r.NZFieldValueID("InvoiceID")));

            // Load fills the header and the two detail lines in insertion order, so Lines[1] is
            // the drum. Loading 40003, another customer's invoice, throws instead.
            Invoice invoice = new Invoice();
            invoice.Load(40001);
            Assert.Equal(new object[] { "INV40001", 100.0, 2, "Drum" }, new object[] { invoice.InvoiceNumber, invoice.InvoiceDue, invoice.Lines.Count, invoice.Lines[1].Description });
            Assert.Throws<ApplicationException>(() => new Invoice().Load(40003));

            // As SendInvoice sends it; the document queue mails the invoice.
            sql = new SQLString("EXEC einfo_Account_InvoiceSendEmail [@DocQInvoiceTypeID], [@InvoiceID], [@CustomerID], [@InvoiceNumber], [@EmailAddress]");
            sql.addInt("@DocQInvoiceTypeID", 1);
            sql.addInt("@InvoiceID", 40001);
            sql.addInt("@CustomerID", 40001);
            sql.addString("@InvoiceNumber", "INV40001");
            sql.addString("@EmailAddress", "billing40001@account.test");
            Connection.ExecuteSQLString(sql);
            // Climbs from the test binaries' directory until a parent contains .run, which holds
            // the mail drop. The trailing slash is trimmed so GetDirectoryName yields the parent
            // rather than the same path.
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(sDir, ".run")))
                sDir = Path.GetDirectoryName(sDir.TrimEnd('/'));
            DirectoryInfo box = new DirectoryInfo(Path.Combine(sDir, ".run", "mail", "box", "new"));
            string sMail = null;
            // The queue mails asynchronously, so the box is polled up to 40 times at 250 ms, about
            // ten seconds, for a file naming the billing address. If none arrives, sMail stays
            // null and the Subject assertion fails.
            for (int i = 0; i < 40 && sMail == null; i++, System.Threading.Thread.Sleep(250))
                sMail = box.Exists ? box.GetFiles().Select(f => File.ReadAllText(f.FullName)).FirstOrDefault(s => s.Contains("billing40001@account.test")) : null;
            Assert.Contains("Subject: Invoice INV40001", sMail);
        }

        [Fact]
        public void APaymentIsScheduledEditedAndCanceledButNotAnotherCustomers()
        {
            // Invoices 40101 (due in 10 days, 100) and 40102 (overdue, 50) belong to the signed-in
            // customer. Invoice 40103 and payment method 40102 belong to customer 40102 and serve
            // as the refused cases.
            Seed(40100);
            Invoice(40101, 40101, -20, 10, 100, 100);
            Invoice(40102, 40101, -50, -20, 50, 50);
            Invoice(40103, 40102, -5, 25, 10, 10);
            PaymentMethod method = new PaymentMethod { AccountTypeID = 6, Nickname = "Checking", AccountNumber = "1234", RoutingNumber = "021000021" };
            // Create stores the method for the signed-in customer and sets AccountID, which the
            // scheduling calls below use.
            method.Create();
            TestDb.Exec("INSERT INTO ARCustomerPaymentMethods (PaymentMethodID, CustomerID) VALUES (40102, 40102)");

            // The payment page and PaymentAll.
            Assert.Equal(new[] { 40102, 40101 }, Customer.InvoiceDetails("40101,40102,40103", out int iTotal, 0, 0).Select(i => i.InvoiceID));
            // InvoiceDetails dropped 40103 from the requested IDs as another customer's, so the
            // total is 2, with 40102 listed before 40101.
            Assert.Equal(2, iTotal);
            // InvoiceIDs returns the customer's open invoices with no asserted order, hence the
            // sort. Nothing is scheduled yet and no method has been used, so the last method is 0.
            Assert.Equal(new[] { 40101, 40102 }, Customer.InvoiceIDs().OrderBy(i => i));
            Assert.Empty(Customer.ScheduledInvoiceIDs());
            Assert.Equal(0, Customer.GetLastPaymentMethodUsed());

            // PaymentSchedule.
            Payment payment = new Payment { PaymentMethodID = method.AccountID, InvoiceIDs = "40101,40102", PaymentDate = DateTime.Today.AddDays(1) };
            // As the schedule step does, any existing schedule for this payment is canceled before
            // a new one is made; the edit below repeats the same two calls.
            payment.CancelScheduled(payment.PaymentID);
            int iPaymentID = Customer.SchedulePayment(payment.PaymentMethodID, payment.InvoiceIDs, payment.PaymentDate);
            // A new schedule returns a positive PaymentID, records the method as last used and
            // marks both invoices scheduled, so 40101 reads {PaymentID, 1, 100}.
            Assert.True(iPaymentID > 0);
            Assert.Equal(method.AccountID, Customer.GetLastPaymentMethodUsed());
            Assert.Equal(new[] { 40101, 40102 }, Customer.ScheduledInvoiceIDs().OrderBy(i => i));
            Assert.Equal(new double[] { iPaymentID, 1, 100 }, Status(40100, 40101));
            // Scheduling returns 0 instead of an ID when the method belongs to another customer,
            // and likewise when an invoice does.
            Assert.Equal(0, Customer.SchedulePayment(40102, "40101", DateTime.Today));
            Assert.Equal(0, Customer.SchedulePayment(method.AccountID, "40103", DateTime.Today));

            // PaymentEdit, then PaymentSchedule of the edited payment.
            payment = new Payment();
            payment.LoadScheduled(iPaymentID);
            // LoadScheduled sums the invoices into PaymentTotal (100 + 50 = 150) and returns the
            // IDs and date as they were scheduled.
            Assert.Equal(new object[] { 40101, 150.0, "40101,40102", DateTime.Today.AddDays(1) }, new object[] { payment.CustomerID, payment.PaymentTotal, payment.InvoiceIDs, payment.PaymentDate });
            payment.InvoiceIDs = "40101";
            // Editing is cancel, then reschedule under a new ID. Invoice 40102, dropped from the
            // list, is unscheduled again, and the old ID no longer loads.
            payment.CancelScheduled(payment.PaymentID);
            int iEditedID = Customer.SchedulePayment(payment.PaymentMethodID, payment.InvoiceIDs, payment.PaymentDate);
            Assert.Equal(new double[] { 0, 0, 50 }, Status(40100, 40102));
            Assert.Throws<ApplicationException>(() => new Payment().LoadScheduled(iPaymentID));

            // PaymentCancel.
            new Payment().CancelScheduled(iEditedID);
            // After canceling, 40101 is back to {0, 0, 100}, and the unscheduled-invoice check
            // reports true through its output parameter.
            Assert.Equal(new double[] { 0, 0, 100 }, Status(40100, 40101));
            Command cmd = new Command();
            cmd.SetProcedure("Web_ARUnscheduledInvoiceExists");
            cmd.AddInt("@CustomerID", 40101);
            cmd.AddBool("@Exists", false, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(cmd);
            Assert.True(cmd.ParameterBool("@Exists"));

            // Another customer's payment: PaymentEdit sees its customer, PaymentCancel is refused.
            TestDb.Exec("INSERT INTO WebPayments (PaymentID, CustomerID, PaymentMethodID, PaymentDate, Amount, Scheduled, Created) VALUES (40102, 40102, 40102, CURDATE(), 10, 1, NOW())");
            payment = new Payment();
            payment.LoadScheduled(40102);
            Assert.NotEqual(Session.CustomerID, payment.CustomerID);
            Assert.Throws<ApplicationException>(() => new Payment().CancelScheduled(40102));
        }

        [Fact]
        public void HistoryPurchasesPaymentsAndAgingOfTheCustomer()
        {
            // Paid invoices and receipts on fixed dates drive the monthly history; the three open
            // invoices, dated relative to today, drive aging. Customer 40202's rows must be
            // excluded from both.
            Seed(40200);
            TestDb.Exec("INSERT INTO ARInvoices (InvoiceID, InvoiceNumber, CustomerID, InvoiceDate, InvoiceTotal, Balance) VALUES (40201, 'D1', 40201, '2023-12-05', 100, 0), "
                + "(40202, 'D2', 40201, '2023-12-31 18:00', 20, 0), (40203, 'J1', 40201, '2024-01-01', 30, 0), (40204, 'X1', 40202, '2023-12-10', 5, 0)");
            TestDb.Exec("INSERT INTO ARReceipts (ReceiptID, ReceiptNumber, CustomerID, ReceiptDate, Method, ReceiptAmount, Unapplied) VALUES (40201, 'R1', 40201, '2023-12-20', '2', 120, 0), "
                + "(40202, 'R2', 40201, '2024-01-03', '1', 40, 10), (40203, 'R3', 40202, '2023-12-20', '1', 5, 0)");
            Invoice(40205, 40201, -10, 0, 100, 100);
            Invoice(40206, 40201, -50, -20, 30, 30);
            Invoice(40207, 40201, -150, -120, 60, 60, "PO-7");

            Command cmd = new Command();
            cmd.SetProcedure("Web_AccountHistory");
            cmd.AddInt("@CustomerID", 40201);
            Connection.ExecuteCommandWithRs(cmd, out Results rs);
            // Each history row is keyed as Year * 100 + Month, so 2023 and 12 give 202312, and a
            // month's sums are found by IndexOf. December purchases are 100 + 20 = 120, counting
            // the invoice at 18:00 on the last day, and payments are R1's 120. January has 30 and
            // 40.
            var months = Column(rs, r => r.NZFieldValueInt("Year") * 100 + r.NZFieldValueInt("Month")).ToList();
            var sums = Column(rs, r => new[] { r.NZFieldValueDouble("Purchases"), r.NZFieldValueDouble("Payments") });
            Assert.Equal(new[] { 120.0, 120.0 }, sums[months.IndexOf(202312)]);
            Assert.Equal(new[] { 30.0, 40.0 }, sums[months.IndexOf(202401)]);

            // December rolls over to January of the next year, as Purchases and Payments.Load pass it.
            rs = Page("einfo_Account_GetAccountHistoryListPurchase_Paging", out int iTotal, "@CustomerID", 40201, "@Year", 2023, "@Month", 12, "@NextYear", 2024, "@NextMonth", 1, "@CurPage", 1, "@PageSize", 10);
            // The December purchase page lists 40202, then 40201. It leaves out January's 40203
            // and the other customer's 40204, and the payment page keeps only R1 for the same
            // reasons.
            Assert.Equal(new[] { 40202, 40201 }, Column(rs, r => r.NZFieldValueID("InvoiceID")));
            rs = Page("einfo_Account_GetAccountHistoryListPay_Paging", out iTotal, "@CustomerID", 40201, "@Year", 2023, "@Month", 12, "@NextYear", 2024, "@NextMonth", 1, "@CurPage", 1, "@PageSize", 10);
            Assert.Equal(new[] { 40201 }, Column(rs, r => r.NZFieldValueID("ReceiptID")));
            // Receipts load through Payment: method code '2' reads as Credit Card and '1' as
            // Check. The other customer's receipt 40203 throws.
            Payment receipt = new Payment();
            receipt.Load(40201);
            Assert.Equal(new object[] { "R1", "Credit Card", 120.0 }, new object[] { receipt.PaymentNumber, receipt.PaymentMethod, receipt.PaymentTotal });
            Assert.Equal("Check", Payment.GetMethodString("1"));
            Assert.Throws<ApplicationException>(() => new Payment().Load(40203));

            // Aging, as AccountAgingList.Load reads it: the buckets, then the documents.
            rs = Page("Web_ARAging_Paging", out iTotal, "@CustomerID", 40201, "@CurPage", 1, "@PageSize", 10);
            // 40205, due today, is current (100), and 40206, twenty days late, falls in 1 to 30
            // (30). Over 90 is 40207's 60 less R2's unapplied 10, giving 50.
            Assert.Equal(new[] { 100.0, 30, 0, 0, 50 }, new[] { "AgeCurrent", "Age1to30", "Age31to60", "Age61to90", "AgeOver90" }.Select(rs.NZFieldValueDouble));
            // NextResults moves to the second result set, the open documents, counted as 4 by
            // @TotalCount. The fully paid invoices are absent.
            Assert.True(rs.NextResults());
            Assert.Equal(4, iTotal);
            Assert.Equal(new[] { "R2", "INV40207", "INV40206", "INV40205" }, Column(rs, r => r.NZFieldValueString("DocNo")));
            // A receipt's unapplied amount shows as a negative balance. An invoice carries its PO
            // as ExtRef and its Age in days past due, 120 for 40207.
            Assert.Equal(new object[] { "Receipt", -10.0 }, new object[] { rs.NZFieldValueString("Type"), rs.NZFieldValueDouble("DocBalance") });
            rs.MoveNext();
            Assert.Equal(new object[] { "Invoice", "PO-7", 120, 60.0 }, new object[] { rs.NZFieldValueString("Type"), rs.NZFieldValueString("ExtRef"), rs.NZFieldValueInt("Age"), rs.NZFieldValueDouble("DocBalance") });
        }

        [Fact]
        public void PaymentMethodsAreAddedUpdatedAndDeletedOnlyForTheCustomer()
        {
            Seed(40300);
            PaymentMethod method = new PaymentMethod { AccountTypeID = 6, Nickname = "Checking", NameOnAccount = "Pat", AccountNumber = "1234", RoutingNumber = "021000021" };
            method.Create();
            PaymentMethods methods = new PaymentMethods();
            methods.Load();
            // Create assigned AccountID, and the list holds exactly that one method for the
            // signed-in customer.
            Assert.Equal(new[] { method.AccountID }, methods.Methods.Select(m => m.AccountID));

            // MethodUpdate: the posted form has no account numbers, which are kept.
            PaymentMethod edited = new PaymentMethod { AccountID = method.AccountID, AccountTypeID = 6, Nickname = "Payroll", NameOnAccount = "Pat", ExpiresOn = new DateTime(2030, 6, 30) };
            // The edited object carries no AccountNumber or RoutingNumber. Loading afterwards
            // still returns the stored 1234 and routing number alongside the new nickname and
            // expiry.
            edited.Save();
            PaymentMethod loaded = new PaymentMethod();
            loaded.Load(method.AccountID);
            Assert.Equal(new object[] { "Payroll", "1234", "021000021", new DateTime(2030, 6, 30) }, new object[] { loaded.Nickname, loaded.AccountNumber, loaded.RoutingNumber, loaded.ExpiresOn });

            // Method 40302 belongs to customer 40302, so Load, Save and Delete each throw rather
            // than touch it.
            TestDb.Exec("INSERT INTO ARCustomerPaymentMethods (PaymentMethodID, CustomerID, Nickname) VALUES (40302, 40302, 'Other')");
            Assert.Throws<ApplicationException>(() => new PaymentMethod().Load(40302));
            Assert.Throws<ApplicationException>(() => new PaymentMethod { AccountID = 40302, Nickname = "Mine" }.Save());
            Assert.Throws<ApplicationException>(() => new PaymentMethod().Delete(40302));

            // Deleting the customer's own method empties the list and makes it unloadable.
            new PaymentMethod().Delete(method.AccountID);
            methods = new PaymentMethods();
            methods.Load();
            Assert.Empty(methods.Methods);
            Assert.Throws<ApplicationException>(() => new PaymentMethod().Load(method.AccountID));
        }

        /// <summary>
        /// Goes to the vault's address the processor redirected to, and makes the vault's answer
        /// (its redirect back) this request, in the same session.
        /// </summary>
        private static void AnswerFromVault()
        {
            // AllowAutoRedirect is off, so the vault's redirect back is read from its Location
            // header instead of being followed. The answer is split at the first '?' into path and
            // query, and a fresh HttpContext is built on them. The current session is moved onto
            // it before it replaces HttpContext.Current, so later code sees the vault's query
            // string in the same session.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(HttpContext.Current.Response.RedirectLocation);
            request.AllowAutoRedirect = false;
            string sAnswer;
            using (WebResponse response = request.GetResponse())
                sAnswer = response.Headers["Location"];
            string[] parts = sAnswer.Split(new[] { '?' }, 2);
            HttpContext context = new HttpContext(new HttpRequest("", parts[0], parts[1]), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, SessionStateUtility.GetHttpSessionStateFromContext(HttpContext.Current));
            HttpContext.Current = context;
        }

        private static void VaultAccepts()
        {
            // Sends an empty POST to /accept on the vault host; the leading slash makes this path
            // replace any path in CCVaultURL. Each round trip that must succeed calls this first.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(ConfigurationManager.AppSettings["CCVaultURL"]), "/accept"));
            request.Method = "POST";
            request.ContentLength = 0;
            request.GetResponse().Close();
        }

        [Fact]
        public void TheVaultDeclinesACardUnlessTheTestMakesItAcceptThenTheCardIsStoredOrCharged()
        {
            // Customer 40401 owes 80 on invoice 40401. The configured vault provider must be
            // enabled for the round trips below.
            Seed(40400);
            Invoice(40401, 40401, -5, 25, 80, 80);
            CCObject card = new CCObject { Nickname = "Visa", CustomerName = Customer.CustomerName, NameOnAccount = "Pat", Zip = "45402" };
            string sReturn = "http://localhost/Account/MethodCCAddComplete?inv=&date=" + DateTime.Today + "&save=1";
            Processor.enmVaultSystems vault = (Processor.enmVaultSystems)Settings.CCVaultProviderID;
            Assert.True(Settings.CCVaultProviderIsEnabled(Settings.CCVaultProviderID));

            // MethodCCAdd, in a session that never showed the sign-in page (no language chosen).
            Assert.Equal("True", PortalRequest.Controller(new AccountController()).MethodCCAdd(new PaymentMethod { AccountTypeID = 1, Nickname = "Visa", NameOnAccount = "Pat", Zip = "45402" }));
            // MethodCCAdd answers "True" and leaves a redirect to the vault URL with vault=1.
            // Without VaultAccepts the answer is a decline, so ProcessVaultResponse returns false,
            // and the empty inv parameter comes back empty.
            Assert.StartsWith(ConfigurationManager.AppSettings["CCVaultURL"] + "?vault=1", HttpContext.Current.Response.RedirectLocation);
            AnswerFromVault();
            Assert.Equal("", HttpContext.Current.Request.QueryString["inv"]);
            Assert.False(new Processor(card, vault, Globals.Environment.Company).ProcessVaultResponse(false));

            // MethodCCAddComplete after the vault has taken the card.
            new Processor(card, vault, Globals.Environment.Company).RedirectToVault(sReturn, true);
            // With the vault told to accept, the answer fills the card's type, masked number and
            // expiry.
            VaultAccepts();
            AnswerFromVault();
            Assert.True(new Processor(card, vault, Globals.Environment.Company).ProcessVaultResponse(false));
            Assert.Equal(new object[] { 1, "XXXX-XXXX-XXXX-1111", new DateTime(2030, 12, 31) }, new object[] { card.ChargeAccountTypeID, card.MaskedCardNumber, card.ExpDate });
            // Strips dashes and X marks to keep the trailing digits, then prefixes twelve X, so
            // XXXX-XXXX-XXXX-1111 becomes XXXXXXXXXXXX1111, the form the stored method lists.
            card.MaskedCardNumber = "XXXXXXXXXXXX" + card.MaskedCardNumber.Replace("-", "").Replace("x", "").Replace("X", "");
            int iAccID = Customer.AddCreditCard(card.ChargeAccountTypeID, card.NameOnAccount, card.Address, card.City, card.State, card.Zip, card.Phone, card.MaskedCardNumber,
                card.ExpDate, card.Nickname, card.PaymentAccountID, Settings.CCVaultProviderID);
            PaymentMethods methods = new PaymentMethods();
            methods.Load();
            Assert.Equal(new[] { "XXXXXXXXXXXX1111" }, methods.Methods.Where(m => m.AccountID == iAccID).Select(m => m.AccountNumber));

            // A one-time payment of the invoice: charged by the vault, not kept as a method.
            card.Amount = 80;
            // The return address now carries inv=40401 and save=0, so the answer names the
            // invoice. ProcessVaultResponse(true) charges the card and leaves Amount at 80.
            new Processor(card, vault, Globals.Environment.Company).RedirectToVault(sReturn.Replace("inv=", "inv=40401").Replace("save=1", "save=0"), false);
            VaultAccepts();
            AnswerFromVault();
            Assert.True(new Processor(card, vault, Globals.Environment.Company).ProcessVaultResponse(true));
            Assert.Equal(80, card.Amount);
            // The charge is recorded against the invoices in the answer's inv parameter. The
            // invoice then shows this PaymentID, not scheduled, with 80 still due. Only the
            // earlier stored card is listed, and the payment cannot be canceled as a scheduled
            // one.
            int iPaymentID = Customer.AddAuthorizedPayment(card.ChargeAccountTypeID, card.NameOnAccount, card.Address, card.City, card.State, card.Zip, card.Phone,
                card.MaskedCardNumber, card.ExpDate, card.Nickname, card.PaymentAccountID, card.TransactionNumber, card.Amount, HttpContext.Current.Request.QueryString["inv"], DateTime.Today);
            Assert.Equal(new double[] { iPaymentID, 0, 80 }, Status(40400, 40401));
            methods = new PaymentMethods();
            methods.Load();
            Assert.Single(methods.Methods);
            Assert.Throws<ApplicationException>(() => new Payment().CancelScheduled(iPaymentID));
        }
    }
}
