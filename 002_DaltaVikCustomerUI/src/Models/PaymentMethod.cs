/*
 * Reads, adds, changes and retires the session customer's saved payment methods. Every query and
 * the save procedure carry the session's CustomerID. A call that finds or changes no row of that
 * customer throws ApplicationException. COLUMNS and Fill let one method (Load) and the whole list
 * (PaymentMethods.Load) read the same columns the same way. Only active methods are read, and
 * Delete only clears Active.
 */
using System;
using System.Collections.Generic;
using DG.DB;

namespace DaltaVik.CustomerUI.Models
{
    /// <summary>
    /// One of the customer's payment methods (ARCustomerPaymentMethods): a card the vault keeps
    /// (AccountNumber is its masked number) or a bank account (types 6 and 7).
    /// </summary>
    public class PaymentMethod
    {
        /// <summary>
        /// The PaymentMethodID; 0 for a method not yet created.
        /// </summary>
        public int AccountID { get; set; }
        public int AccountTypeID { get; set; }
        public string Nickname { get; set; } = "";
        public string NameOnAccount { get; set; } = "";
        public string Address { get; set; } = "";
        public string City { get; set; } = "";
        public string State { get; set; } = "";
        public string Zip { get; set; } = "";
        public string Phone { get; set; } = "";
        public string AccountNumber { get; set; } = "";
        public string RoutingNumber { get; set; } = "";
        /// <summary>
        /// DateTime.MinValue until a date is loaded or set.
        /// </summary>
        public DateTime ExpiresOn { get; set; } = DateTime.MinValue;

        internal const string COLUMNS = "SELECT m.PaymentMethodID, m.AccountTypeID, m.Nickname, m.NameOnAccount, m.Address, m.City, m.State, m.Zip, m.Phone, "
            + "m.AccountNumber, m.RoutingNumber, m.ExpiresOn FROM ARCustomerPaymentMethods m WHERE m.CustomerID = [@CustomerID] AND m.Active = 1";

        /// <summary>
        /// Copies the current row and does not advance it. The caller moves through the results and
        /// closes them.
        /// </summary>
        internal void Fill(Results res)
        {
            AccountID = res.NZFieldValueID("PaymentMethodID");
            AccountTypeID = res.NZFieldValueInt("AccountTypeID");
            Nickname = res.NZFieldValueString("Nickname");
            NameOnAccount = res.NZFieldValueString("NameOnAccount");
            Address = res.NZFieldValueString("Address");
            City = res.NZFieldValueString("City");
            State = res.NZFieldValueString("State");
            Zip = res.NZFieldValueString("Zip");
            Phone = res.NZFieldValueString("Phone");
            AccountNumber = res.NZFieldValueString("AccountNumber");
            RoutingNumber = res.NZFieldValueString("RoutingNumber");
            ExpiresOn = res.NZFieldValueDateTime("ExpiresOn");
        }

        /// <summary>
        /// Throws ApplicationException when the method is not one of the session customer's.
        /// </summary>
        public void Load(int id)
        {
            // Both IDs must match, so an active method of another customer is treated like a
            // missing one.
            SQLString sql = new SQLString(COLUMNS + " AND m.PaymentMethodID = [@PaymentMethodID]");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            sql.addInt("@PaymentMethodID", id);
            Results res;
            if (!Connection.ExecuteSQLStringWithRs(sql, out res))
            {
                throw new ApplicationException("The payment method is not the customer's.");
            }
            Fill(res);
            Connection.CloseResults(res);
        }

        /// <summary>
        /// Takes the method out of use (payments made with it keep it).
        /// </summary>
        public void Delete(int id)
        {
            // Retiring only clears Active, so COLUMNS stops returning the method while its row
            // stays. The id argument is used, not AccountID.
            SQLString sql = new SQLString("UPDATE ARCustomerPaymentMethods SET Active = 0 WHERE PaymentMethodID = [@PaymentMethodID] AND CustomerID = [@CustomerID]");
            sql.addInt("@PaymentMethodID", id);
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            // No row changed means the method is unknown or not the customer's. An already retired
            // method still matches and does not throw.
            if (Connection.ExecuteSQLString(sql) == 0)
            {
                throw new ApplicationException("The payment method is not the customer's.");
            }
        }

        /// <summary>
        /// Saves the changes to the method; an empty account or routing number keeps the stored
        /// one.
        /// </summary>
        public void Save()
        {
            // With AccountID 0 this does the same as Create.
            AccountID = SaveMethod(AccountID);
        }

        /// <summary>
        /// Adds the method to the session customer's and sets AccountID.
        /// </summary>
        public void Create()
        {
            AccountID = SaveMethod(0);
        }

        private int SaveMethod(int iPaymentMethodID)
        {
            Command cmd = new Command();
            cmd.SetProcedure("einfo_Account_PaymentMethodSave");
            cmd.AddInt("@PaymentMethodID", iPaymentMethodID);
            cmd.AddInt("@CustomerID", Globals.Environment.Session.CustomerID);
            cmd.AddInt("@AccountTypeID", AccountTypeID);
            cmd.AddString("@Nickname", Nickname);
            cmd.AddString("@NameOnAccount", NameOnAccount);
            cmd.AddString("@Address", Address);
            cmd.AddString("@City", City);
            cmd.AddString("@State", State);
            cmd.AddString("@Zip", Zip);
            cmd.AddString("@Phone", Phone);
            cmd.AddZNString("@AccountNumber", AccountNumber);
            cmd.AddZNString("@RoutingNumber", RoutingNumber);
            cmd.AddZNDate("@ExpiresOn", ExpiresOn);
            cmd.AddBool("@Active", true);
            cmd.AddInt("@NewID", 0, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(cmd);
            int iID = cmd.NZParameterInt("@NewID");
            // A 0 from the procedure is taken as a refusal and raises the same error as Load and
            // Delete.
            if (iID == 0)
            {
                throw new ApplicationException("The payment method is not the customer's.");
            }
            return iID;
        }
    }

    /// <summary>
    /// The session customer's payment methods in use.
    /// </summary>
    public class PaymentMethods
    {
        public List<PaymentMethod> Methods = new List<PaymentMethod>();

        /// <summary>
        /// Appends the active methods in PaymentMethodID order without clearing Methods first.
        /// </summary>
        public void Load()
        {
            SQLString sql = new SQLString(PaymentMethod.COLUMNS + " ORDER BY m.PaymentMethodID");
            sql.addInt("@CustomerID", Globals.Environment.Session.CustomerID);
            Results res;
            Connection.ExecuteSQLStringWithRs(sql, out res);
            while (res.HasMoreRecords())
            {
                PaymentMethod m = new PaymentMethod();
                m.Fill(res);
                Methods.Add(m);
                res.MoveNext();
            }
            Connection.CloseResults(res);
        }
    }
}
