using System.Collections.Generic;
using DG.DB;
using Globals;

namespace einfo
{
    /// <summary>
    /// The customer (location) the signed-in contact works at.
    /// </summary>
    public class Customer
    {
        /// <summary>
        /// Makes the customer the session's location, with the contact's rights there: the
        /// contact's WebFeatures masked by the customer's (0 when the contact is not linked). In
        /// master mode the session covers all the master customer's locations.
        /// </summary>
        public static void ChangeLocation(int iCustomerID, bool bMasterMode = false)
        {
            SQLString sql = new SQLString("cc.CustomerID = [@CustomerID] AND cc.ContactID = [@ContactID]");
            sql.addInt("@CustomerID", iCustomerID);
            sql.addInt("@ContactID", Environment.Session.ContactID);
            int iFeatures = Connection.GetSingleDBValueNZInt("cc.WebFeatures & COALESCE(cf.Features, 0)",
                "ARCustomerContact cc LEFT JOIN WebARCustomerFeatures cf ON cf.CustomerID = cc.CustomerID", sql.getSQLString());
            DBSession.Set("CustomerID", iCustomerID.ToString());
            DBSession.Set("Features", iFeatures.ToString());
            DBSession.Set("IsMasterMode", bMasterMode ? "1" : "0");
            DBSession.Set("MasterCustomerID", bMasterMode ? iCustomerID.ToString() : "0");
        }

        /// <summary>
        /// The name of the session's customer.
        /// </summary>
        public static string CustomerName
        {
            get
            {
                SQLString sql = new SQLString("SELECT CustomerName FROM ARCustomers WHERE CustomerID = [@CustomerID]");
                sql.addInt("@CustomerID", Environment.Session.CustomerID);
                return Connection.GetSingleDBValueNZString(sql.getSQLString());
            }
        }

        /// <summary>
        /// The licence and the session's right to the feature, giving the session's customer,
        /// master customer and rights.
        /// </summary>
        public static bool SimpleAccessCheck(Environment.Constants.enmRightsFeatures enmFeatureFlag, out int iCustomerID, out int iMasterCustomerID, out int iFeatures)
        {
            iCustomerID = Environment.Session.CustomerID;
            iMasterCustomerID = Environment.Session.MasterCustomerID;
            iFeatures = Environment.Session.FeatureMask;
            return new Utils().CheckCustomerAccess(iCustomerID, iFeatures, enmFeatureFlag);
        }

        /// <summary>
        /// An invoice as the payment page shows it.
        /// </summary>
        public class CustomerInvoiceData
        {
            public int InvoiceID = 0;
            public string InvoiceNumber = "";
            public System.DateTime DueDate = System.DateTime.MinValue;
            public double DueAmount = 0;
        }

        /// <summary>
        /// The session customer's invoices among the comma-separated IDs: one page of them (page
        /// size 0: all), and the count of all.
        /// </summary>
        public static List<CustomerInvoiceData> InvoiceDetails(string sInvoiceIDs, out int iTotalCount, int iCurPage, int iPageSize)
        {
            Command cmd = new Command();
            cmd.SetProcedure("einfo_Account_GetInvoiceDetails_Paging");
            cmd.AddInt("@CustomerID", Environment.Session.CustomerID);
            cmd.AddString("@InvoiceIDs", sInvoiceIDs);
            cmd.AddInt("@CurPage", iCurPage);
            cmd.AddInt("@PageSize", iPageSize);
            cmd.AddInt("@TotalCount", 0, Command.ParameterDirection.OUT);
            List<CustomerInvoiceData> list = new List<CustomerInvoiceData>();
            Connection.ExecuteCommandWithRs(cmd, out Results rs);
            iTotalCount = cmd.NZParameterInt("@TotalCount");
            while (rs.HasMoreRecords())
            {
                list.Add(new CustomerInvoiceData { InvoiceID = rs.NZFieldValueID("InvoiceID"), InvoiceNumber = rs.NZFieldValueString("InvoiceNumber"),
                    DueDate = rs.NZFieldValueDateTime("DueDate"), DueAmount = rs.NZFieldValueDouble("Due") });
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
            return list;
        }

        /// <summary>
        /// The session customer's open invoices (with a balance).
        /// </summary>
        public static List<int> InvoiceIDs()
        {
            return IDList("SELECT i.InvoiceID FROM ARInvoices i WHERE i.CustomerID = [@CustomerID] AND i.Balance > 0");
        }

        /// <summary>
        /// The session customer's invoices that a payment made on the portal covers.
        /// </summary>
        public static List<int> ScheduledInvoiceIDs()
        {
            return IDList("SELECT DISTINCT pi.InvoiceID FROM WebPaymentInvoices pi INNER JOIN WebPayments p ON p.PaymentID = pi.PaymentID WHERE p.CustomerID = [@CustomerID]");
        }

        private static List<int> IDList(string sSQL)
        {
            SQLString sql = new SQLString(sSQL);
            sql.addInt("@CustomerID", Environment.Session.CustomerID);
            List<int> list = new List<int>();
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            while (rs.HasMoreRecords())
            {
                list.Add(rs.NZFieldValueID("InvoiceID"));
                rs.MoveNext();
            }
            Connection.CloseResults(rs);
            return list;
        }

        /// <summary>
        /// The payment method of the session customer's latest payment, if it is still in use; 0
        /// when there is none.
        /// </summary>
        public static int GetLastPaymentMethodUsed()
        {
            SQLString sql = new SQLString("p.PaymentID = (SELECT MAX(q.PaymentID) FROM WebPayments q INNER JOIN ARCustomerPaymentMethods m ON m.PaymentMethodID = q.PaymentMethodID "
                + "WHERE q.CustomerID = [@CustomerID] AND m.Active = 1)");
            sql.addInt("@CustomerID", Environment.Session.CustomerID);
            return Connection.GetSingleDBValueNZInt("p.PaymentMethodID", "WebPayments p", sql.getSQLString());
        }

        /// <summary>
        /// Schedules the payment of the session customer's invoices among the comma-separated IDs
        /// (their balances) with one of its payment methods; 0 when the method is not the
        /// customer's or no invoice is.
        /// </summary>
        public static int SchedulePayment(int iPaymentMethodID, string sInvoiceIDs, System.DateTime dPaymentDate)
        {
            return SavePayment(iPaymentMethodID, sInvoiceIDs, dPaymentDate, "", 0);
        }

        /// <summary>
        /// Records a payment the card vault has charged (its transaction and amount) for the
        /// invoices, with the card kept as an unlisted payment method; 0 when no invoice is the
        /// session customer's.
        /// </summary>
        public static int AddAuthorizedPayment(int iChargeAccountTypeID, string sNameOnAccount, string sAddress, string sCity, string sState, string sZip, string sPhone,
            string sMaskedCardNumber, System.DateTime dExpDate, string sNickname, string sPaymentAccountID, string sTransactionNumber, double dAmount, string sInvoiceIDs,
            System.DateTime dPaymentDate)
        {
            int iMethodID = SavePaymentMethod(iChargeAccountTypeID, sNameOnAccount, sAddress, sCity, sState, sZip, sPhone, sMaskedCardNumber, dExpDate, sNickname,
                sPaymentAccountID, Configuration.Settings.CCVaultProviderID, false);
            return SavePayment(iMethodID, sInvoiceIDs, dPaymentDate, sTransactionNumber, dAmount);
        }

        /// <summary>
        /// Adds a card the vault stored (sPaymentAccountID is its token) to the session
        /// customer's payment methods.
        /// </summary>
        public static int AddCreditCard(int iChargeAccountTypeID, string sNameOnAccount, string sAddress, string sCity, string sState, string sZip, string sPhone,
            string sMaskedCardNumber, System.DateTime dExpDate, string sNickname, string sPaymentAccountID, int iVaultProviderID)
        {
            return SavePaymentMethod(iChargeAccountTypeID, sNameOnAccount, sAddress, sCity, sState, sZip, sPhone, sMaskedCardNumber, dExpDate, sNickname,
                sPaymentAccountID, iVaultProviderID, true);
        }

        private static int SavePaymentMethod(int iChargeAccountTypeID, string sNameOnAccount, string sAddress, string sCity, string sState, string sZip, string sPhone,
            string sMaskedCardNumber, System.DateTime dExpDate, string sNickname, string sPaymentAccountID, int iVaultProviderID, bool bActive)
        {
            Command cmd = new Command();
            cmd.SetProcedure("einfo_Account_PaymentMethodSave");
            cmd.AddInt("@PaymentMethodID", 0);
            cmd.AddInt("@CustomerID", Environment.Session.CustomerID);
            cmd.AddInt("@AccountTypeID", iChargeAccountTypeID);
            cmd.AddString("@Nickname", sNickname);
            cmd.AddString("@NameOnAccount", sNameOnAccount);
            cmd.AddString("@Address", sAddress);
            cmd.AddString("@City", sCity);
            cmd.AddString("@State", sState);
            cmd.AddString("@Zip", sZip);
            cmd.AddString("@Phone", sPhone);
            cmd.AddString("@AccountNumber", sMaskedCardNumber);
            cmd.AddZNDate("@ExpiresOn", dExpDate);
            cmd.AddString("@PaymentAccountID", sPaymentAccountID);
            cmd.AddZNInt("@VaultProviderID", iVaultProviderID);
            cmd.AddBool("@Active", bActive);
            cmd.AddInt("@NewID", 0, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(cmd);
            return cmd.NZParameterInt("@NewID");
        }

        private static int SavePayment(int iPaymentMethodID, string sInvoiceIDs, System.DateTime dPaymentDate, string sTransactionNumber, double dAmount)
        {
            Command cmd = new Command();
            cmd.SetProcedure("einfo_Account_SchedulePayment");
            cmd.AddInt("@CustomerID", Environment.Session.CustomerID);
            cmd.AddInt("@ContactID", Environment.Session.ContactID);
            cmd.AddInt("@PaymentMethodID", iPaymentMethodID);
            cmd.AddString("@InvoiceIDs", sInvoiceIDs);
            cmd.AddDate("@PaymentDate", dPaymentDate);
            cmd.AddZNString("@TransactionNumber", sTransactionNumber);
            cmd.AddZNDouble("@Amount", dAmount);
            cmd.AddInt("@PaymentID", 0, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(cmd);
            return cmd.NZParameterInt("@PaymentID");
        }
    }
}
