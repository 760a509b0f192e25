using System;
using System.Data.SqlClient;
using DG.LM;

namespace DG.Utils.Net.DGServer
{
    /// <summary>
    /// Licence handler of a server program: reads the site's installed key from the system
    /// database (CoSystem.LMKeys) and asks LM whether a feature is licensed.
    /// </summary>
    public class LMH
    {
        public delegate void LogEventHandler(string sMsg);

        private readonly LogEventHandler _log;
        private readonly DG.LM.LM _lm = new DG.LM.LM();
        private string _sConnection;
        private bool _bLoaded;

        public LMH(LogEventHandler log)
        {
            _log = log;
        }

        public void SetClientSqlServerInfo(string sServer, string sUser, string sPassword, string sAppName)
        {
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder
            {
                DataSource = sServer, InitialCatalog = "CoSystem", UserID = sUser, Password = sPassword, ApplicationName = sAppName
            };
            _sConnection = sb.ConnectionString;
        }

        public void SetClientVersion(int iMajor, int iMinor)
        {
            _lm.Major = iMajor;
            _lm.Minor = iMinor;
        }

        /// <summary>
        /// Loads sKey, or the installed key when sKey is empty. False when there is no key or LM
        /// refuses it.
        /// </summary>
        public bool LoadKey(bool bReadVersionFromKey, string sKey)
        {
            _bLoaded = false;
            try
            {
                if (string.IsNullOrEmpty(sKey))
                {
                    sKey = InstalledKey();
                }
                _bLoaded = !string.IsNullOrEmpty(sKey) && _lm.LoadKey(sKey, bReadVersionFromKey);
            }
            catch (Exception ex)
            {
                _log?.Invoke("License key not loaded: " + ex.Message);
            }
            return _bLoaded;
        }

        private string InstalledKey()
        {
            using (SqlConnection conn = new SqlConnection(_sConnection))
            using (SqlCommand cmd = new SqlCommand("SELECT LicenseKey FROM LMKeys ORDER BY KeyID DESC", conn))
            {
                conn.Open();
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>
        /// True when the loaded key has not expired and grants the feature users.
        /// </summary>
        public bool IssueSiteLicense(Features feature)
        {
            if (!_bLoaded || (_lm.Expires && _lm.ExpDate < DateTime.Today))
            {
                return false;
            }
            return _lm.GetUsers(feature) > 0;
        }
    }
}
