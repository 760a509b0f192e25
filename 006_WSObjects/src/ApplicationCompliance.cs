using System;
using System.Data.SqlClient;

namespace ApplicationCompliance
{
    public class VersionCompatibilityInfo
    {
        public bool IsCompatible;
        public string CompanyDatabase_Version;
    }

    /// <summary>
    /// Whether a client program may work on a company database: its major and minor version must
    /// be those of the database (CoDatabaseVersion.Version).
    /// </summary>
    public class ApplicationVersionCheck
    {
        public enum AppNames
        {
            RAP
        }

        public VersionCompatibilityInfo CheckCompatibility(AppNames app, Version vAppVersion, string sConnection)
        {
            VersionCompatibilityInfo vci = new VersionCompatibilityInfo();
            using (SqlConnection conn = new SqlConnection(sConnection))
            using (SqlCommand cmd = new SqlCommand("SELECT Version FROM CoDatabaseVersion", conn))
            {
                conn.Open();
                vci.CompanyDatabase_Version = cmd.ExecuteScalar() as string ?? "";
            }
            Version vDb;
            vci.IsCompatible = Version.TryParse(vci.CompanyDatabase_Version, out vDb)
                && vDb.Major == vAppVersion.Major && vDb.Minor == vAppVersion.Minor;
            return vci;
        }
    }
}
