/*
 * Compares the revision recorded in the database for the einfoSync script with the revision
 * stamped inside the SQL script embedded in this assembly, and reports a mismatch either as a flag
 * or as an HTML error fragment. Both public members call the two private readers in turn. Any
 * exception is passed to Globals.Environment.SuppressError and treated as no mismatch. Revisions
 * are compared as strings, so each reader turns a missing value into "0" to keep the comparison
 * defined.
 */
using System;
using System.IO;
using System.Reflection;

namespace einfo.DB
{
    public class Tools
    {

        #region revision
        /// <summary>
        /// Manifest resource name of the embedded script; if no resource has exactly this name the
        /// stream is null, the StreamReader constructor throws, and the public callers suppress
        /// that error.
        /// </summary>
        private static string EINFO_DB_SCRIPT = "einfoAPP.db.einfoDatabaseScript.sql";

        public static bool DBRevisionIsCurrent
        {
            get
            {
                try 
                {
                    if (GetDBRevision() != GetCompatibleDBRevision())
                    {
                        return false;
                    }
                }
                catch (Exception ex) 
                { 
                    // Probably an error with under-privileged account. Suppress.
                    Globals.Environment.SuppressError(ex);
                }
                
                // Suppressed errors assume valid revision
                return true;
            }
        }

        public static string DBRevisionStatus()
        {
            try
            {
                string sFoundRev = GetDBRevision();
                string sExpectedRev = GetCompatibleDBRevision();

                if (sFoundRev != sExpectedRev)
                {
                    // The [@More] slot is filled from sMaintenanceErr, which stays empty, so it
                    // renders as nothing before the trailing break.
                    string sErrTemplate = @"<span class='error'>
Database revision issue detected...<br/>
Expected database revision:  [@Expected]<br/>
Found [@CompanyDB] at revision:  [@Found]<br/></span>
[@More]<br/>
";
                    string sMaintenanceErr = "";

                    return sErrTemplate
                        .Replace("[@Expected]", sExpectedRev)
                        .Replace("[@Found]", sFoundRev)
                        .Replace("[@CompanyDB]", Globals.Environment.dbDatabase)
                        .Replace("[@More]", sMaintenanceErr);                    
                }
            }
            catch (Exception ex) 
            {
                Globals.Environment.SuppressError(ex);
            }

            // Reached both when the revisions match and when an error was suppressed, so an empty
            // result does not distinguish the two.
            return "";
        }

        private static string GetDBRevision()
        {
            string sRet = DG.DB.Connection.GetSingleDBValueNZString(@"
SELECT Revision
FROM CoSQLScriptLog
WHERE ScriptName = 'einfoSync'
");
            
            if (string.IsNullOrEmpty(sRet))
            {
                    return "0";
            }

            return sRet;
        }

        private static string GetCompatibleDBRevision()
        {
            string sRet;
            using (StreamReader rd = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(EINFO_DB_SCRIPT)))
            {
                sRet = GetScriptRevision(rd);
            }
            
            if (string.IsNullOrEmpty(sRet))
            {
                return "0";
            }

            return sRet;
        }

        private static string GetScriptRevision(StreamReader rd)
        {
            string sRev = "";

            string sStr = rd.ReadLine();
            while (sStr != null && sStr.Contains("$LastChangedRevision: ") == false)
            {
                sStr = rd.ReadLine();
            }

            if (sStr != null && sStr.Contains("$LastChangedRevision: "))
            {
                // For a line "-- $LastChangedRevision: 1234 $" the split yields "1234 $" as its
                // second part, and trimming dollar signs, spaces and quotes leaves "1234".
                sRev = sStr.Split(new string[1] { "$LastChangedRevision: " }, StringSplitOptions.None)[1].Trim(new char[3] { '$', ' ', '\'' });
            }

            return sRev;
        }
        #endregion revision

        public Tools()
        {}
    }
}
