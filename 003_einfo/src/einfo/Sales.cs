using DG.DB;
using Globals;

namespace einfo
{
    /// <summary>
    /// The sales settings of the session's customer.
    /// </summary>
    public class Sales
    {
        /// <summary>
        /// The PO number the customer's orders and service calls are placed under; "" when none.
        /// </summary>
        public static string GetBlanketPO()
        {
            SQLString sql = new SQLString("SELECT BlanketPO FROM ARCustomers WHERE CustomerID = [@CustomerID]");
            sql.addInt("@CustomerID", Environment.Session.CustomerID);
            return Connection.GetSingleDBValueNZString(sql.getSQLString());
        }

        /// <summary>
        /// Whether the customer's orders and service calls need a PO number.
        /// </summary>
        public static bool GetRequirePONum()
        {
            SQLString sql = new SQLString("CustomerID = [@CustomerID]");
            sql.addInt("@CustomerID", Environment.Session.CustomerID);
            return Connection.GetSingleDBValueNZInt("RequirePONum", "ARCustomers", sql.getSQLString()) == 1;
        }
    }
}
