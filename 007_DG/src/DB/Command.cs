using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using DG.DB.Utils;

namespace DG.DB
{
    /// <summary>
    /// Command object for passing stored procs and parameters to the database.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// One SqlCommand is created per Command. It is recreated by ClearParameters after Dispose,
        /// and it has no connection attached in this class.
        /// </summary>
        internal SqlCommand _InternalCmd;

        /// <summary>
        /// Direction of a stored procedure parameter.
        /// </summary>
        public enum ParameterDirection
        {
            /// <summary>
            /// Numbering differs from System.Data.ParameterDirection; ConvertDirection maps between
            /// the two.
            /// </summary>
            IN = 0,
            OUT = 1,
            INOUT = 2,
            RET = 3
        }

        #region Private methods

        /// <summary>
        /// Convert some string input to a formatted string for a date field.
        /// </summary>
        /// <param name="input">Date to format.</param>
        /// <returns>Valid formatted date value</returns>
        private SqlDateTime DBDate(DateTime input)
        {
            // The SqlDateTime limits are years 1753 to 9999, which is narrower than DateTime.
            // Values outside this range are sent as the SQL minimum, not rejected.
            DateTime bottom = (DateTime)SqlDateTime.MinValue;
            DateTime top = (DateTime)SqlDateTime.MaxValue;
            if (input >= bottom && input <= top)
            {
                return new SqlDateTime(input);
            }
            // DateTime.MinValue and default(DateTime) fall outside the SQL range, so they come out
            // as 1753-01-01 and not as NULL. Use the ZN variants to send NULL.
            return SqlDateTime.MinValue;
        }

        /// <summary>
        /// Convert from the shDB direction to a database direction.
        /// </summary>
        /// <param name="direction">shDB direction object.</param>
        /// <returns>Database enum.</returns>
        private System.Data.ParameterDirection ConvertDirection(DG.DB.Command.ParameterDirection direction)
        {
            switch (direction)
            {
                case Command.ParameterDirection.IN: 
                    return System.Data.ParameterDirection.Input;
                case Command.ParameterDirection.OUT:
                    return System.Data.ParameterDirection.Output;
                case Command.ParameterDirection.INOUT:
                    return System.Data.ParameterDirection.InputOutput;
                case Command.ParameterDirection.RET:
                    return System.Data.ParameterDirection.ReturnValue;
                default:
                    // Any value outside the enum is sent as an input parameter.
                    return System.Data.ParameterDirection.Input;
            }
        }


        /// <summary>
        /// Add a new instance of a parameter to the command object.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="oValue">Value of the parameter.</param>
        /// <param name="direction">Direction of parameter.</param>
        private void Add(string sName, object oValue, DG.DB.Command.ParameterDirection direction)
        {
            // AddWithValue infers the SQL type from the value's runtime type. Null becomes DBNull,
            // so the type cannot be inferred and is left at the provider default.
            this._InternalCmd.Parameters.AddWithValue(sName, this.NDBN(oValue)).Direction = this.ConvertDirection(direction);
        }

        /// <summary>
        /// Add a new instance of a parameter to the command object.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="oValue">Value of the parameter.</param>
        /// <param name="iLen">Length of the parameter if necessary (depends on parameter type).</param>
        /// <param name="direction">Direction of parameter.</param>
        private void Add(string sName, object oValue, int iLen, DG.DB.Command.ParameterDirection direction)
        {
            SqlParameter param = this._InternalCmd.Parameters.AddWithValue(sName, this.NDBN(oValue));

            param.Direction = this.ConvertDirection(direction);
            // Size is set after the value. For string and binary types, a value longer than Size
            // is cut to Size when sent.
            param.Size = iLen;
        }

        /// <summary>
        /// Nz a value, but properly passes it.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <param name="oValue">Value passed in.</param>
        /// <param name="oDefault">Replacement value.</param>
        private void NzAddParameter(string sName, object oValue, object oDefault)
        {
            // Only a C# null is replaced. DBNull and empty strings pass through as they are.
            if (null == oValue)
            {
                this._InternalCmd.Parameters.AddWithValue(sName, oDefault);
            }
            else
            {
                this._InternalCmd.Parameters.AddWithValue(sName, oValue);
            }
        }

        /// <summary>
        /// Initialize internal command object.
        /// </summary>
        private void Initialize()
        {
            this._InternalCmd = new SqlCommand();
            // CommandText is used as a procedure name and not as SQL text. SetProcedure must be
            // called before the command runs.
            this._InternalCmd.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Add a new instance of a (optional) parameter to the command object.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="oValue">Value of the parameter.</param>
        private void ZNAdd(string sName, object oValue)
        {
            this.AddZNInternal(sName, oValue);
        }

        /// <summary>
        /// Add a new instance of a (optional) parameter to the command object.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="oValue">Value of the parameter.</param>
        /// <param name="iLen">Length of the parameter if necessary (depends on parameter type).</param>
        private void ZNAdd(string sName, object oValue, int iLen)
        {
            // The Size is set on whatever parameter AddZNInternal returns. That is never null,
            // because every branch adds one.
            this.AddZNInternal(sName, oValue).Size = iLen;
        }

        /// <summary>
        /// Add a new parameter internally.
        /// </summary>
        /// <param name="sName">Name of the param.</param>
        /// <param name="oValue">Value of the param.</param>
        /// <returns>Newly created parameter.</returns>
        private SqlParameter AddZNInternal(string sName, object oValue)
        {
            SqlParameter parm = null;
            // Null always becomes DBNull, and no DbType is set for it.
            if (null == oValue)
            {
                return this._InternalCmd.Parameters.AddWithValue(sName, DBNull.Value);
            }
            // A switch on the runtime type name. Each "empty" value for its type is sent as NULL:
            // 0, "", dates at or before the SQL minimum, 0.0, and false.
            switch (oValue.GetType().FullName)
            {
                case "System.Int32":
                case "System.Int16":
                    // This unboxing cast only works for Int32. A boxed Int16 would throw here. The
                    // public callers in this class pass int only.
                    if ((int)oValue == 0)
                    {
                        oValue = DBNull.Value;
                    }
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    // DbType is forced after AddWithValue, so a NULL value still goes out with the
                    // intended type.
                    parm.DbType = DbType.Int32;
                    break;
                case "System.String":
                    if ((string)oValue == "")
                    {
                        oValue = DBNull.Value;
                    }
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    parm.DbType = System.Data.DbType.String;
                    break;
                case "System.DateTime":
                    DateTime dt = (DateTime)oValue;
                    // This also catches DateTime.MinValue, so an unset date goes out as NULL. For
                    // example, 0001-01-01 gives NULL, and 1753-01-01 00:00:00 gives NULL as well.
                    if (dt <= SqlDateTime.MinValue.Value)
                    {
                        oValue = DBNull.Value;
                    }
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    parm.DbType = DbType.DateTime;
                    break;
                case "System.Decimal":
                    // Converts through double, so any decimal equal to zero, such as 0.00m, gives
                    // NULL.
                    if (0.0 == Convert.ToDouble(oValue))
                    {
                        oValue = DBNull.Value;
                    }
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    parm.DbType = DbType.Decimal;
                    break;
                case "System.Double":
                    if (0.0 == (double)oValue)
                    {
                        oValue = DBNull.Value;
                    }
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    parm.DbType = DbType.Double;
                    break;
                case "System.Float":
                    if (0.0 == (float)oValue)
                    {
                        oValue = DBNull.Value;
                    }
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    parm.DbType = DbType.Single;
                    break;
                case "System.Boolean":
                    // With a ZN bool, false is sent as NULL, so it can only pass true or NULL.
                    if (!(bool)oValue)
                    {
                        oValue = DBNull.Value;
                    }
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    parm.DbType = DbType.Boolean;
                    break;
                default:
                    parm = this._InternalCmd.Parameters.AddWithValue(sName, oValue);
                    break;
            }
            return parm;
        }

        /// <summary>
        /// De facto standard null handling routine.
        /// </summary>
        /// <param name="input">Native .NET object.</param>
        /// <returns>Processed native .NET object</returns>
        private object NDBN(object input)
        {
            if (null == input)
            {
                return DBNull.Value;
            }
            return input;
        }


        /// <summary>
        /// De facto standard null handling routine.
        /// </summary>
        /// <param name="o">Parameter to read.</param>
        /// <returns>Processed native .NET object</returns>
        private object NZ(SqlParameter o)
        {
            // SqlString.Null and the other SqlTypes nulls count as missing too.
            if (DBNull.Value != o.Value && !(o.Value is INullable n && n.IsNull))
            {
                return o.Value;
            }
            // The default depends on the parameter's DbType, which comes from inference or from
            // the ZN setup. Types not listed, such as Int16, give back the original null value
            // unchanged.
            switch (o.DbType)
            {
                case DbType.Int32:
                    return 0;
                case DbType.String:
                    return "";
                case DbType.DateTime:
                    return DateTime.MinValue;
                case DbType.Decimal:
                    return new decimal(0);
                case DbType.Double:
                    return 0.0;
                case DbType.Boolean:
                    return false;
                default:
                    return o.Value;
            }
        }


        /// <summary>
        /// Return the current value of the specified parameter.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Object value.</returns>
        private object ParameterValue(string sName)
        {
            // The name indexer on SqlParameterCollection throws IndexOutOfRangeException for an
            // unknown name.
            return this._InternalCmd.Parameters[sName].Value;
        }

        /// <summary>
        /// Return the current value of the specified parameter. If the value is a database null, return a default value for the parameter type.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Object value.</returns>
        private object NzParameterValue(string sName)
        {
            return this.NZ(this._InternalCmd.Parameters[sName]);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Command()
        {
            this.Initialize();
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Release the internal command object.
        /// </summary>
        public void Dispose()
        {
            if (null != this._InternalCmd)
            {
                this._InternalCmd.Dispose();
            }
            this._InternalCmd = null;
        }

        #endregion


        /// <summary>
        /// Clear all parameters from the command's parameter collection; but do not destroy the collection.
        /// </summary>
        public void ClearParameters()
        {
            if (null != this._InternalCmd)
            {
                // Keeps the same SqlCommand, so CommandText stays, and the next call can reuse the
                // procedure name or replace it.
                this._InternalCmd.Parameters.Clear();
            }
            else
            {
                // After Dispose, this gives a fresh command. CommandText then has to be set again.
                this.Initialize();
            }
        }

        /// <summary>
        /// Set the procedure to be called.
        /// </summary>
        /// <param name="sProcName">Full stored procedure name.</param>
        /// <param name="iNumParams">Number of parameters in procedure.</param>
        [Obsolete]
        public void SetProcedure(string sProcName, int iNumParams)
        {
            // The parameter count is ignored.
            this.SetProcedure(sProcName);            
        }

        /// <summary>
        /// Set the procedure to be called.
        /// </summary>
        /// <param name="sProcName">Full stored procedure name.</param>
        public void SetProcedure(string sProcName)
        {
            this._InternalCmd.CommandText = sProcName;
        }


        /// <summary>
        /// Write the SQL executable string for this command to the debug output.
        /// </summary>
        public void debugPrint()
        {
            string debugstring = this.getSQLString();

            // Tabs become five spaces and CRLF becomes LF before the text is split into lines.
            string[] lines = debugstring.Replace("\t", "     ").Replace("\r", "").Split('\n');

            DG.Common.Diagnostics.WriteDebugLines(lines);
        }

        /// <summary>
        /// Generate an SQL Executable string.
        /// </summary>
        /// <returns>String being used to execute the command with parameters.</returns>
        public string getSQLString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("EXECUTE ");
            // Builds text for display only. Values are put in as literals through the quoting
            // helpers, and the text is not what the SqlCommand sends.
            sb.Append(this._InternalCmd.CommandText + ' ');

            for (int iPos = 0; iPos < this._InternalCmd.Parameters.Count; iPos++)
            {
                // Uses the DbType set or inferred for each parameter. Values from DBDate are
                // SqlDateTime, so the first date branch handles them.
                switch (this._InternalCmd.Parameters[iPos].DbType)
                {
                    case System.Data.DbType.Date:
                    case System.Data.DbType.DateTime:
                    case System.Data.DbType.DateTime2:
                    case System.Data.DbType.DateTimeOffset:
                        if ((this._InternalCmd.Parameters[iPos].Value) is SqlDateTime)
                        {
                            sb.Append(this._InternalCmd.Parameters[iPos].ParameterName + "=" +
                                    DG.DB.Utils.Basic.SQLQuotedDateString(((SqlDateTime)this._InternalCmd.Parameters[iPos].Value).Value) +
                                    ", ");
                        }
                        else if ((this._InternalCmd.Parameters[iPos].Value) is DateTime)
                        {
                            sb.Append(this._InternalCmd.Parameters[iPos].ParameterName + "=" + 
                                DG.DB.Utils.Basic.SQLQuotedDateString((DateTime)this._InternalCmd.Parameters[iPos].Value) + ", ");
                        }
                        else if (DBNull.Value == this._InternalCmd.Parameters[iPos].Value)
                        {
                            // An unset ZN date is sent as NULL.
                            sb.Append(this._InternalCmd.Parameters[iPos].ParameterName + "=NULL, ");
                        }
                        else
                        {
                            sb.Append(this._InternalCmd.Parameters[iPos].ParameterName + "=" +
                                DG.DB.Utils.Basic.SQLQuotedDateString(Convert.ToDateTime(this._InternalCmd.Parameters[iPos].Value)) + ", ");
                        }
                        break;
                    case System.Data.DbType.AnsiString:
                    case System.Data.DbType.String:
                    case System.Data.DbType.AnsiStringFixedLength:
                    case System.Data.DbType.StringFixedLength:
                        // A DBNull value prints as an empty quoted string here, not as NULL.
                        sb.Append(this._InternalCmd.Parameters[iPos].ParameterName + "=" +
                            DG.DB.Utils.Basic.SQLQuotedString(this._InternalCmd.Parameters[iPos].Value.ToString()) + ", ");
                        break;
                    case System.Data.DbType.Boolean:
                        // A ZN false is sent as NULL.
                        sb.Append(this._InternalCmd.Parameters[iPos].ParameterName + "=" +
                            (DBNull.Value == this._InternalCmd.Parameters[iPos].Value ? "NULL"
                                : Convert.ToBoolean(this._InternalCmd.Parameters[iPos].Value) ? "1" : "0") + ", ");
                        break;
                    default:
                        sb.Append(this._InternalCmd.Parameters[iPos].ParameterName + "=" + 
                            this._InternalCmd.Parameters[iPos].SqlValue.ToString() + ", ");
                        break;
                }
            }

            string result = sb.ToString();
            // Removes the separator after the last parameter. With no parameters it leaves the
            // trailing space after the name.
            if (result.EndsWith(", "))
            {
                result = result.Substring(0, result.Length - 2);
            }

            return result;
        }


        #region Add methods

        #region Integer

        /// <summary>
        /// Add an Int Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="iValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddInt(string sName, int iValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, iValue, direction);
        }

        /// <summary>
        /// Add an Int Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="iValue">Value to be passed to the stored procedure.</param>
        public void AddInt(string sName, int iValue)
        {
            this.Add(sName, iValue, DG.DB.Command.ParameterDirection.IN);
        }
        #endregion

        #region ID

        /// <summary>
        /// Add an ID (int) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="iValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddID(string sName, int iValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, iValue, direction);
        }

        /// <summary>
        /// Add an ID (int) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="iValue">Value to be passed to the stored procedure.</param>
        public void AddID(string sName, int iValue)
        {
            this.Add(sName, iValue, DG.DB.Command.ParameterDirection.IN);
        }
        #endregion

        #region Decimal

        /// <summary>
        /// Explicit Decimal handling.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <param name="dcValue">Value of parameter.</param>
        /// <param name="iScale">Scale of parameter (portion after decimal point).</param>
        /// <param name="iPrecision">Precision parameter (total characters in parameter excluding decimal point).</param>
        /// <param name="direction">Direction of parameter.</param>
        public void AddDecimal(string sName, decimal dcValue, int iScale, int iPrecision, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, dcValue, direction);            
            this._InternalCmd.Parameters[sName].Scale = (byte)iScale;
            this._InternalCmd.Parameters[sName].Precision = (byte)iPrecision;
        }

        /// <summary>
        /// Add an Binary Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="binValue">Value to be passed to the stored procedure.</param>
        public void AddBinary(string sName, byte[] binValue)
        {
            this.Add(sName, binValue, DG.DB.Command.ParameterDirection.IN);
        }

        /// <summary>
        /// Add an Decimal Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dcValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddDecimal(string sName, decimal dcValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, dcValue, direction);
        }

        /// <summary>
        /// Add an Decimal Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dcValue">Value to be passed to the stored procedure.</param>
        public void AddDecimal(string sName, decimal dcValue)
        {
            this.Add(sName, dcValue, DG.DB.Command.ParameterDirection.IN);
        }
        #endregion

        #region Double

        /// <summary>
        /// Add an Double Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dblValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddDouble(string sName, double dblValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, dblValue, direction);
        }

        /// <summary>
        /// Add an Double Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dblValue">Value to be passed to the stored procedure.</param>
        public void AddDouble(string sName, double dblValue)
        {
            this.Add(sName, dblValue, DG.DB.Command.ParameterDirection.IN);
        }
        #endregion

        #region Currency

        /// <summary>
        /// Add an Currency Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="curValue">Value to be passed to the stored procedure.</param>
        public void AddCurrency(string sName, currency curValue)
        {
            // Sent as a double, so the SQL type is inferred as float and not as money or decimal.
            this.Add(sName, (double)curValue, DG.DB.Command.ParameterDirection.IN);
        }

        /// <summary>
        /// Add an Currency Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="curValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddCurrency(string sName, currency curValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, (double)curValue, direction);
        }
        #endregion

        #region String

        /// <summary>
        /// Add a String Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="sValue">Value to be passed to the stored procedure.</param>
        /// <param name="iLen">Length of the String parameter.</param>
        public void AddAnsiString(string sName, string sValue, int iLen)
        {
            // Adds an explicitly typed varchar of fixed size, so Unicode characters are not kept.
            // It is always input only.
            SqlParameter parm = this._InternalCmd.Parameters.Add(sName, SqlDbType.VarChar, iLen);
            parm.Value = this.NDBN(sValue);
            parm.Direction = System.Data.ParameterDirection.Input;
        }

        /// <summary>
        /// Add a String Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="sValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddString(string sName, string sValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, sValue, direction);
        }

        /// <summary>
        /// Add a String (IN) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="sValue">Value to be passed to the stored procedure.</param>
        public void AddString(string sName, string sValue)
        {
            this.Add(sName, sValue, DG.DB.Command.ParameterDirection.IN);
        }

        /// <summary>
        /// Add a String Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="sValue">Value to be passed to the stored procedure.</param>
        /// <param name="iLen">Length of the String parameter.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddString(string sName, string sValue, int iLen, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, sValue, iLen, direction);
        }

        /// <summary>
        /// Add a String (IN) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="sValue">Value to be passed to the stored procedure.</param>
        /// <param name="iLen">Length of the String parameter.</param>
        public void AddString(string sName, string sValue, int iLen)
        {
            this.Add(sName, sValue, iLen, Command.ParameterDirection.IN);
        }
        #endregion

        #region Bool

        /// <summary>
        /// Add a Bool Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="bValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddBool(string sName, bool bValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, bValue, direction);
        }

        /// <summary>
        /// Add a Bool (IN) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="bValue">Value to be passed to the stored procedure.</param>
        public void AddBool(string sName, bool bValue)
        {
            this.Add(sName, bValue, Command.ParameterDirection.IN);
        }
        #endregion

        #region DateTime

        /// <summary>
        /// Add a DateTime Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        public void AddDateTime(string sName, DateTime dtValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, this.DBDate(dtValue), direction);
        }

        /// <summary>
        /// Add a DateTime (IN) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        public void AddDateTime(string sName, DateTime dtValue)
        {
            this.Add(sName, this.DBDate(dtValue), Command.ParameterDirection.IN);
        }
        #endregion

        #region Date

        /// <summary>
        /// Add a Date Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        /// <remarks>Does not contain a time.</remarks>
        public void AddDate(string sName, DateTime dtValue, DG.DB.Command.ParameterDirection direction)
        {
            this.Add(sName, this.DBDate(dtValue.Date), direction);
        }

        /// <summary>
        /// Add a Date (IN) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        /// <remarks>Does not contain a time.</remarks>
        public void AddDate(string sName, DateTime dtValue)
        {
            this.Add(sName, this.DBDate(dtValue.Date), Command.ParameterDirection.IN);
        }
        #endregion

        #region Time

        /// <summary>
        /// Add a Time Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        /// <param name="direction">Direction of the parameter.</param>
        /// <remarks>Does not contain a date.</remarks>
        public void AddTime(string sName, DateTime dtValue, DG.DB.Command.ParameterDirection direction)
        {
            // This round trip through the current culture's long time text drops fractional
            // seconds. Parse fills in today's date, so the value sent is a full datetime for
            // today.
            this.Add(sName, this.DBDate(DateTime.Parse(dtValue.ToLongTimeString())), direction);
        }

        /// <summary>
        /// Add a Time (IN) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        /// <remarks>Does not contain a date.</remarks>
        public void AddTime(string sName, DateTime dtValue)
        {
            this.Add(sName, DBDate(DateTime.Parse(dtValue.ToLongTimeString())), Command.ParameterDirection.IN);
        }
        #endregion

        #region ZNString

        /// <summary>
        /// Add a String Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="sValue">Value to be passed to the stored procedure.</param>
        public void AddZNString(string sName, string sValue)
        {
            this.ZNAdd(sName, sValue);
        }

        /// <summary>
        /// Add a String Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="sValue">Value to be passed to the stored procedure.</param>
        /// <param name="iLen">Length of the String parameter.</param>
        public void AddZNString(string sName, string sValue, int iLen)
        {
            this.ZNAdd(sName, sValue, iLen);
        }
        #endregion

        #region ZNDouble

        /// <summary>
        /// Add a Double Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dblValue">Value to be passed to the stored procedure.</param>
        public void AddZNDouble(string sName, double dblValue)
        {
            this.ZNAdd(sName, dblValue);
        }
        #endregion

        #region ZNDatetime

        /// <summary>
        /// Add a DateTime Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        public void AddZNDateTime(string sName, DateTime dtValue)
        {
            this.ZNAdd(sName, dtValue);
        }
        #endregion

        #region ZNDate

        /// <summary>
        /// Add a Date Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="dtValue">Value to be passed to the stored procedure.</param>
        /// <remarks>Does not contain a time.</remarks>
        public void AddZNDate(string sName, DateTime dtValue)
        {
            // Midnight of the given day. MinValue.Date stays below the SQL minimum and is sent as
            // NULL.
            this.ZNAdd(sName, dtValue.Date);
        }
        #endregion

        #region ZNInt

        /// <summary>
        /// Add an Int Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="iValue">Value to be passed to the stored procedure.</param>
        public void AddZNInt(string sName, int iValue)
        {
            this.ZNAdd(sName, iValue);
        }
        #endregion

        #region ZNID

        /// <summary>
        /// Add an ID (int) Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="iValue">Value to be passed to the stored procedure.</param>
        public void AddZNID(string sName, int iValue)
        {
            this.ZNAdd(sName, iValue);
        }
        #endregion

        #region ZNBool

        /// <summary>
        /// Add a Bool Parameter to the stored procedure parameter collection.
        /// </summary>
        /// <param name="sName">Name of the parameter.</param>
        /// <param name="bValue">Value to be passed to the stored procedure.</param>
        public void AddZNBool(string sName, bool bValue)
        {
            this.ZNAdd(sName, bValue);
        }
        #endregion

        #endregion

        #region Parameter fetching methods

        /// <summary>
        /// Safe fetching of Db NULL parameter values.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value is / is not Db NULL</returns>
        /// <remarks>Method exists to allow 'NZ' style NULL checking, without actually
        /// fetching a parameter value (inefficient).</remarks>
        public bool ParameterIsNull(string sName)
        {
            object val = this._InternalCmd.Parameters[sName].Value;
            // Also true for an output parameter whose value has not been set yet and is still C#
            // null.
            if (val == DBNull.Value || null == val)
            {
                return true;
            }
            return false;
        }

        #region Singles
        /// <summary>
        /// Return the current value of the specified parameter as a Decimal.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a decimal.</returns>
        public decimal ParameterDecimal(string sName)
        {
            return Convert.ToDecimal(this._InternalCmd.Parameters[sName].Value);
        }
        /// <summary>
        /// Return the current value of the specified parameter as a Double.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a double.</returns>
        public double ParameterDouble(string sName)
        {
            return Convert.ToDouble(this._InternalCmd.Parameters[sName].Value);
        }

        /// <summary>
        /// Return the current value of the specified parameter as a Currency.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a currency.</returns>
        public currency ParameterCurrency(string sName)
        {
            return (currency)Convert.ToDouble(this._InternalCmd.Parameters[sName].Value);
        }

        /// <summary>
        /// Return the current value of the specified parameter as a Bool.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a bool.</returns>
        public bool ParameterBool(string sName)
        {
            return (bool)this._InternalCmd.Parameters[sName].Value;
        }

        /// <summary>
        /// Return the current value of the specified parameter as a String.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a string.</returns>
        public string ParameterString(string sName)
        {
            return (string)this._InternalCmd.Parameters[sName].Value;
        }

        /// <summary>
        /// Return the current value of the specified parameter as a DateTime.
        /// </summary>
        /// <param name="iIndex">Ordinal of the parameter</param>
        /// <returns>Value, as a date time.</returns>
        public DateTime ParameterDateTime(int iIndex)
        {
            // Works only when the value is boxed as SqlDateTime, which is what DBDate inputs give.
            // An output value the provider wrote back as a DateTime fails this cast.
            return (DateTime)(SqlDateTime)this._InternalCmd.Parameters[iIndex].Value;
        }

        /// <summary>
        /// Return the current value of the specified parameter as a DateTime.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a date time.</returns>
        public DateTime ParameterDateTime(string sName)
        {
            return (DateTime)(SqlDateTime)this._InternalCmd.Parameters[sName].Value;
        }

        /// <summary>
        /// Return the current value of the specified parameter as an ID (int).
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as an ID (int).</returns>
        public int ParameterID(string sName)
        {
            return (int)this._InternalCmd.Parameters[sName].Value;
        }

        /// <summary>
        /// Return the value of a specified parameter as an int.
        /// </summary>
        /// <param name="iIndex">Index of the parameter.</param>
        /// <returns>Value of the parameter as an int.</returns>
        public int ParameterInt(int iIndex)
        {
            return (int)this._InternalCmd.Parameters[iIndex].Value;
        }

        /// <summary>
        /// Return the current value of the specified parameter as an int.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as an int.</returns>
        public int ParameterInt(string sName)
        {
            return (int)this._InternalCmd.Parameters[sName].Value;
        }
        #endregion

        #region NZ Singles
		/// <summary>
        /// Return the current value of the specified parameter as a String, or an empty string if parameter is db null.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a string.</returns>
        public string NZParameterString(string sName)
        {
            // Works for NULL only if the DbType is String. A null inferred as another type gives
            // DBNull back, and this cast then throws.
            return (string)this.NzParameterValue(sName);
        }

        /// <summary>
        /// Return the current value of the specified parameter as a Decimal, or 0 if the value is DBNull.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a decimal.</returns>
        public decimal NZParameterDecimal(string sName)
        {
            return Convert.ToDecimal(this.NzParameterValue(sName));
        }
        /// <summary>
        /// Return the current value of the specified parameter as a Double, or 0 if the value is DBNull.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a double.</returns>
        public double NZParameterDouble(string sName)
        {
            return Convert.ToDouble(this.NzParameterValue(sName));
        }

        /// <summary>
        /// Return the current value of the specified parameter as a currency, or 0 if the value is DBNull.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a currency.</returns>
        public currency NZParameterCurrency(string sName)
        {
            return (currency)Convert.ToDouble(this.NzParameterValue(sName));
        }

        /// <summary>
        /// Return the current value of the specified parameter as a bool, or false if the value is DBNull.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a bool.</returns>
        public bool NZParameterBool(string sName)
        {
            return (bool)this.NzParameterValue(sName);
        }

        /// <summary>
        /// Return the current value of the specified parameter as a DateTime, or DateTime.MinValue if the value is DBNull.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as a date time.</returns>
        public DateTime NZParameterDateTime(string sName)
        {
            // Handles either boxing of the value, SqlDateTime or DateTime, because inputs come
            // from DBDate and outputs may come back as DateTime.
            object val = this.NzParameterValue(sName);
            if (val is SqlDateTime)
            {
                return ((SqlDateTime)val).Value;
            }
            else if(val is DateTime)
            {
                return (DateTime)val;
            }
            else
            {
                // The last branch parses the text form in the current culture. A DBNull left by a
                // non-date DbType gives "", which fails to parse.
                return Convert.ToDateTime(val.ToString());
            }
        }

        /// <summary>
        /// Return the current value of the specified parameter as an ID (int), or 0 if the value is DBNull.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as an ID (int).</returns>
        public int NZParameterID(string sName)
        {
            return (int)this.NzParameterValue(sName);
        }

        /// <summary>
        /// Return the current value of the specified parameter as an int, or 0 if the value is DBNull.
        /// </summary>
        /// <param name="sName">Name of parameter.</param>
        /// <returns>Value, as an int.</returns>
        public int NZParameterInt(string sName)
        {
            return (int)this.NzParameterValue(sName);
        }
        #endregion
        #endregion
    }
}
