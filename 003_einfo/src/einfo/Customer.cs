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
    }
}
