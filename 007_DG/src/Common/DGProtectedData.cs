using System;
using System.Security.Cryptography;
using System.Text;
using DG.DB;

namespace DG.Common
{
    public class DGProtectedDataValue
    {
        public enum enmCategory
        {
            Password = 1
        }
    }

    /// <summary>
    /// Values kept only as salted hashes in the company database. A user's password is
    /// CoUsers.PasswordHash, the SHA-256 of CoUsers.PasswordSalt followed by the password.
    /// </summary>
    public class DGProtectedData
    {
        public enum RequestContext
        {
            UserLogin
        }

        public static DGProtectedData Instance { get; } = new DGProtectedData();

        /// <summary>
        /// Base64 SHA-256 of the salt followed by the value (UTF-8).
        /// </summary>
        public static string HashValue(string sSalt, string sValue)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(sSalt + sValue)));
            }
        }

        /// <summary>
        /// True when sValue is the protected value of the category named sName for sOwner, on the
        /// open connection. An unknown user or a user with no password never matches.
        /// </summary>
        public bool TestValue(RequestContext context, string sOwner, DGProtectedDataValue.enmCategory category, string sName, string sValue)
        {
            SQLString q = new SQLString("SELECT PasswordSalt, PasswordHash FROM CoUsers WHERE UserID = [@UserID]");
            q.addString("@UserID", sOwner);
            Results rs;
            bool bMatch = false;
            if (Connection.ExecuteSQLStringWithRs(q, out rs))
            {
                string sHash = rs.NZFieldValueString("PasswordHash");
                bMatch = sHash.Length > 0 && sHash == HashValue(rs.NZFieldValueString("PasswordSalt"), sValue);
            }
            Connection.CloseResults(rs);
            return bMatch;
        }
    }
}
