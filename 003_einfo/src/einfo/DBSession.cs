using System;
using System.Web;
using DG.DB;
using DG.Exceptions;

namespace einfo
{
    /// <summary>
    /// The e-info session of one browser: a WebSessions row with its named values in
    /// WebSessionValues. The ASP.NET session holds the row's ID.
    /// </summary>
    public class DBSession
    {
        private const string ID_KEY = "einfo.DBSessionID";

        private static string SessionID
        {
            get
            {
                string sID = HttpContext.Current.Session[ID_KEY] as string;
                if (string.IsNullOrEmpty(sID))
                {
                    throw new GeneralException("No e-info session is established.");
                }
                return sID;
            }
        }

        /// <summary>
        /// Starts a new session for the user (a contact or, for a legacy login, a customer).
        /// </summary>
        public static void Establish(string sHostAddress, string sUserID)
        {
            string sID = Guid.NewGuid().ToString("N");
            SQLString sql = new SQLString("INSERT INTO WebSessions (SessionID, UserID, HostAddress, Started) VALUES ([@SessionID], [@UserID], [@HostAddress], GETDATE())");
            sql.addString("@SessionID", sID);
            sql.addString("@UserID", sUserID);
            sql.addString("@HostAddress", sHostAddress);
            Connection.ExecuteSQLString(sql);
            HttpContext.Current.Session[ID_KEY] = sID;
        }

        /// <summary>
        /// "" when the value was never set.
        /// </summary>
        public static string Get(string sName)
        {
            SQLString sql = new SQLString("SELECT Value FROM WebSessionValues WHERE SessionID = [@SessionID] AND Name = [@Name]");
            sql.addString("@SessionID", SessionID);
            sql.addString("@Name", sName);
            return Connection.GetSingleDBValueNZString(sql.getSQLString());
        }

        public static void Set(string sName, string sValue)
        {
            SQLString sql = new SQLString("DELETE FROM WebSessionValues WHERE SessionID = [@SessionID] AND Name = [@Name]");
            sql.addString("@SessionID", SessionID);
            sql.addString("@Name", sName);
            Connection.ExecuteSQLString(sql);
            sql = new SQLString("INSERT INTO WebSessionValues (SessionID, Name, Value) VALUES ([@SessionID], [@Name], [@Value])");
            sql.addString("@SessionID", SessionID);
            sql.addString("@Name", sName);
            sql.addString("@Value", sValue);
            Connection.ExecuteSQLString(sql);
        }

        /// <summary>
        /// Ends this browser's session, and every session started a day or more ago.
        /// </summary>
        public static void CleanSessions()
        {
            string sID = HttpContext.Current.Session[ID_KEY] as string;
            string sWhere = " WHERE Started < DATEADD(dd, -1, GETDATE()) OR SessionID = [@SessionID]";
            SQLString sql = new SQLString("DELETE FROM WebSessionValues WHERE SessionID IN (SELECT SessionID FROM WebSessions" + sWhere + ")");
            sql.addString("@SessionID", sID);
            Connection.ExecuteSQLString(sql);
            sql = new SQLString("DELETE FROM WebSessions" + sWhere);
            sql.addString("@SessionID", sID);
            Connection.ExecuteSQLString(sql);
            HttpContext.Current.Session.Remove(ID_KEY);
        }
    }
}
