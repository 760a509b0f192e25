using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DG.DB
{
    /// <summary>
    /// The ambient database connection. Each thread (each web request) has its own: OpenConnection
    /// makes it, every static call below uses it, CloseConnection ends it. Transactions begun by
    /// name nest: only the outermost commit commits, and any rollback rolls the whole one back.
    /// </summary>
    public class Connection
    {
        [ThreadStatic]
        private static Connection _current;

        private SqlConnection _conn;
        private SqlTransaction _trans;
        private int _iTransDepth;
        private string _sServer, _sDatabase, _sUser, _sPassword, _sAppName;

        /// <summary>
        /// The current thread's connection.
        /// </summary>
        public static Connection GetInstance()
        {
            if (_current == null)
            {
                throw new InvalidOperationException("No database connection is open.");
            }
            return _current;
        }

        /// <summary>
        /// A connection string; each null argument takes the value of this connection.
        /// </summary>
        public string GetConnectionString(string sServer, string sDatabase, string sUser, string sPassword, string sAppName)
        {
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder();
            sb.DataSource = sServer ?? _sServer;
            sb.InitialCatalog = sDatabase ?? _sDatabase;
            sb.UserID = sUser ?? _sUser;
            sb.Password = sPassword ?? _sPassword;
            sb.ApplicationName = sAppName ?? _sAppName;
            return sb.ConnectionString;
        }

        public static void OpenConnection(string sServer, string sDatabase, string sUser, string sPassword, string sAppName)
        {
            CloseConnection();
            Connection c = new Connection
            {
                _sServer = sServer, _sDatabase = sDatabase, _sUser = sUser, _sPassword = sPassword, _sAppName = sAppName
            };
            c._conn = new SqlConnection(c.GetConnectionString(null, null, null, null, null));
            c._conn.Open();
            _current = c;
        }

        public static void CloseConnection()
        {
            Connection c = _current;
            _current = null;
            if (c != null)
            {
                if (c._trans != null)
                {
                    c._trans.Dispose();
                }
                c._conn.Dispose();
            }
        }

        private static SqlCommand NewCommand(SqlCommand cmd)
        {
            Connection c = GetInstance();
            cmd.Connection = c._conn;
            cmd.Transaction = c._trans;
            return cmd;
        }

        private static SqlCommand TextCommand(string sql)
        {
            return NewCommand(new SqlCommand(sql) { CommandType = CommandType.Text });
        }

        /// <summary>
        /// Every result set of the command, and true when the first one has rows.
        /// </summary>
        private static bool Fill(SqlCommand cmd, out Results rs)
        {
            DataSet ds = new DataSet();
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(ds);
            }
            rs = new Results { _InternalRs = ds };
            return ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0;
        }

        #region Stored procedures

        /// <summary>
        /// Runs the command's stored procedure; output parameters come back on the Command.
        /// </summary>
        public static int ExecuteCommand(Command cmd)
        {
            return NewCommand(cmd._InternalCmd).ExecuteNonQuery();
        }

        public static bool ExecuteCommandWithRs(Command cmd, out Results rs)
        {
            return Fill(NewCommand(cmd._InternalCmd), out rs);
        }

        #endregion

        #region SQL text

        public static int ExecuteSQLString(string sql)
        {
            using (SqlCommand cmd = TextCommand(sql))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static int ExecuteSQLString(SQLString sql)
        {
            return ExecuteSQLString(sql.getSQLString());
        }

        public static bool ExecuteSQLStringWithRs(string sql, out Results rs)
        {
            using (SqlCommand cmd = TextCommand(sql))
            {
                return Fill(cmd, out rs);
            }
        }

        public static bool ExecuteSQLStringWithRs(SQLString sql, out Results rs)
        {
            return ExecuteSQLStringWithRs(sql.getSQLString(), out rs);
        }

        public static int ExecuteStatement(SQLStatement statement, SQLStatement.StatementType type)
        {
            return ExecuteSQLString(statement.getSQLString(type));
        }

        /// <summary>
        /// Disposes the results; null is allowed.
        /// </summary>
        public static void CloseResults(Results rs)
        {
            if (rs != null)
            {
                rs.Dispose();
            }
        }

        #endregion

        #region Single values

        /// <summary>
        /// The first column of the first row, or null when there is no row.
        /// </summary>
        private static object SingleValue(string sql)
        {
            using (SqlCommand cmd = TextCommand(sql))
            {
                return cmd.ExecuteScalar();
            }
        }

        private static string SingleSQL(string sField, string sTable, string sWhere)
        {
            return "SELECT " + sField + " FROM " + sTable + (string.IsNullOrEmpty(sWhere) ? "" : " WHERE " + sWhere);
        }

        /// <summary>
        /// Throws when there is no row or the value is NULL.
        /// </summary>
        private static object RequiredValue(string sql)
        {
            object o = SingleValue(sql);
            if (o == null || o == DBNull.Value)
            {
                throw new DG.Exceptions.GeneralException("No value found: " + sql);
            }
            return o;
        }

        public static int GetSingleDBValueInt(string sql)
        {
            return Convert.ToInt32(RequiredValue(sql));
        }

        public static int GetSingleDBValueInt(string sField, string sTable, string sWhere)
        {
            return GetSingleDBValueInt(SingleSQL(sField, sTable, sWhere));
        }

        /// <summary>
        /// 0 when there is no row or the value is NULL.
        /// </summary>
        public static int GetSingleDBValueNZInt(string sField, string sTable, string sWhere)
        {
            object o = SingleValue(SingleSQL(sField, sTable, sWhere));
            return (o == null || o == DBNull.Value) ? 0 : Convert.ToInt32(o);
        }

        public static string GetSingleDBValueString(string sql)
        {
            return Convert.ToString(RequiredValue(sql));
        }

        /// <summary>
        /// "" when there is no row or the value is NULL.
        /// </summary>
        public static string GetSingleDBValueNZString(string sql)
        {
            object o = SingleValue(sql);
            return (o == null || o == DBNull.Value) ? "" : Convert.ToString(o);
        }

        #endregion

        #region Transactions

        public static void BeginTrans(string sName)
        {
            Connection c = GetInstance();
            if (c._trans == null)
            {
                c._trans = c._conn.BeginTransaction();
            }
            c._iTransDepth++;
        }

        /// <summary>
        /// Begins a transaction only when none is open; bStarted tells whether this call began it.
        /// </summary>
        public static void BeginTrans(string sName, ref bool bStarted)
        {
            bStarted = GetInstance()._trans == null;
            if (bStarted)
            {
                BeginTrans(sName);
            }
        }

        public static void CommitTrans(string sName)
        {
            Connection c = GetInstance();
            if (c._trans == null)
            {
                return;
            }
            if (--c._iTransDepth <= 0)
            {
                c._trans.Commit();
                c._trans.Dispose();
                c._trans = null;
                c._iTransDepth = 0;
            }
        }

        public static void CommitTrans(string sName, ref bool bStarted)
        {
            if (bStarted)
            {
                CommitTrans(sName);
                bStarted = false;
            }
        }

        public static void RollbackTrans(string sName)
        {
            Connection c = _current;
            if (c == null || c._trans == null)
            {
                return;
            }
            try
            {
                c._trans.Rollback();
            }
            finally
            {
                c._trans.Dispose();
                c._trans = null;
                c._iTransDepth = 0;
            }
        }

        public static void RollbackTrans(string sName, bool bStarted)
        {
            if (bStarted)
            {
                RollbackTrans(sName);
            }
        }

        #endregion

        /// <summary>
        /// Runs a script file, batch by batch (batches are separated by lines holding only GO).
        /// A file that can't be read gives false and its reason in sError; an SQL error throws.
        /// </summary>
        public static bool RunScriptFromFile(string sFilename, ref string sError)
        {
            string sScript;
            try
            {
                sScript = File.ReadAllText(sFilename, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
            foreach (string sBatch in Regex.Split(sScript, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (sBatch.Trim().Length > 0)
                {
                    ExecuteSQLString(sBatch);
                }
            }
            return true;
        }
    }
}
