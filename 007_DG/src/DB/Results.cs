using System;
using System.Data;
using System.Data.SqlTypes;

namespace DG.DB
{
    /// <summary>
    /// Results object for returning a set of results.
    /// </summary>
    public class Results:IDisposable
    {
        /// <summary>
        /// Holds every table returned by one call; the cursor fields below index into it. Null
        /// after Dispose, and most members then throw NullReferenceException because only a few
        /// check for null.
        /// </summary>
        public DataSet _InternalRs{get; set;}
        
        //stores where we are within multiple recordsets returned.
        private int _iCurrentTable = 0;
        //stores where we are within the current recordset.
        private int _iCurrentRow = 0;

        #region constructors
        /// <summary>
        /// Default constructor only.
        /// </summary>
        public Results()
        {
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Implementation of IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Dispose may run twice because the first call leaves the field null and the second
            // skips this block.
            if(this._InternalRs != null)
            {
                // Clear empties the rows of every table. A DataSet the caller still holds will be
                // empty after this, even if it was assigned from outside.
                this._InternalRs.Clear();
                this._InternalRs = null;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Determine whether the resulting set contains a specified column.
        /// This is not case sensitive.
        /// </summary>
        /// <param name="columnName">Column name to search for.</param>
        /// <returns>True if the column is within the resulset, false otherwise.</returns>
        public virtual bool Contains(string columnName)
        {
            // Matches against the current table only, so after NextResults the same name can give
            // a different answer. DataColumnCollection.Contains ignores case.
            return this._InternalRs.Tables[this._iCurrentTable].Columns.Contains(columnName);
        }

        /// <summary>
        /// Moves to the first record in the results.
        /// </summary>
        public virtual void MoveFirst()
        {
            this._iCurrentRow = 0;
        }

        /// <summary>
        /// Moves to a specified result.
        /// </summary>
        /// <param name="iIndex">0 based index.</param>
        public virtual void MoveTo(int iIndex)
        {
            // No bounds check. An index past the end shows up as a false from HasMoreRecords or as
            // an exception on the next field read.
            this._iCurrentRow = iIndex;
        }

        /// <summary>
        /// Moves to the next result.
        /// </summary>
        public virtual void MoveNext()
        {
            // Moves only the row cursor. The usual loop is "while HasMoreRecords: read fields,
            // MoveNext".
            this._iCurrentRow++;
        }

        /// <summary>
        /// Determines whether the remainder of this set of results has more data.
        /// </summary>
        /// <returns>True if the resulting set has more data, false otherwise.</returns>
        /// <remarks>A call to this function will move to the next available result set.</remarks>
        public virtual bool NextResults()
        {
            // Only moves when another table exists. On the last table the cursor stays where it is
            // and false is returned.
            if(this._InternalRs.Tables.Count > (this._iCurrentTable + 1))
            {
                // The row cursor resets before the table index moves, so reading starts at row 0
                // of the new table.
                this._iCurrentRow = 0;
                this._iCurrentTable++;
                // The result only reports whether the new table has rows. An empty table in the
                // middle still advances the cursor but returns false, which ends a "while
                // NextResults" loop early. DoAnyRemainingResultsHaveRecords looks past it.
                return this.HasMoreRecords();
            }
            return false;
        }

        /// <summary>
        /// Determines whether the resulting set contains more recordsets.
        /// </summary>
        /// <returns>True if there are more recordsets within this result</returns>
        /// <remarks>A call to this function does not automatically move to the next available result set.</remarks>
        public virtual bool HasMoreResults()
        {
            bool bRes = false;
            if(this._InternalRs != null)
            {
                // With tables 0..2 and the cursor on table 1, 3 > 2 is true. On table 2, 3 > 3 is
                // false.
                if(this._InternalRs.Tables.Count > (this._iCurrentTable + 1))
                {
                    bRes = true;
                }
            }            
            return bRes;
        }
 
        /// <summary>
        /// Determines whether any of the remaining results contain rows.
        /// </summary>
        /// <returns>True, if any of the remaining recordsets contain any records.</returns>
        /// <remarks>While this function is being called (and returns true) you may need to check the RecordCount of
        /// each recordset.</remarks>
        public virtual bool DoAnyRemainingResultsHaveRecords() 
        { 
            // The unread rows of the current table count first. If the row cursor is at 0 of 3,
            // this returns true without looking further.
            if(this.HasMoreRecords()==true) 
                return true;

            if(this.HasMoreResults() == true)
            {
                int iLoop;
                // Scans every later table, so an empty table between two filled ones does not hide
                // the later rows. The cursor is not moved.
                for(iLoop = this._iCurrentTable+1; iLoop < this._InternalRs.Tables.Count; iLoop++) 
                    if(this._InternalRs.Tables[iLoop].Rows.Count > 0)
                        return true;
                
            }

            return false;
            
        }


        /// <summary>
        /// Count the total number of records in the current recordset.
        /// </summary>
        /// <returns>Total number of records in a recordset.</returns>
        public virtual int RecordCount()
        {
            return this._InternalRs.Tables[this._iCurrentTable].Rows.Count;
        }

        /// <summary>
        /// Count the total number of columns in the current recordset.
        /// </summary>
        /// <returns>Total number of columns in the recorset.</returns>
        public virtual int ColumnCount()
        {
            return this._InternalRs.Tables[this._iCurrentTable].Columns.Count;
        }

        /// <summary>
        /// Determines whether there are more results to be read from the current recordset.
        /// </summary>
        /// <returns>
        /// true indicates there are more records for the current recordset
        /// false indicates the end of the recordset has been reached
        /// </returns>
        public virtual bool HasMoreRecords()
        {
            try
            {
                // Also false when _InternalRs is null or the table index is out of range, so a
                // fresh Results with no data reports no records instead of throwing.
                return (this._InternalRs != null && this._InternalRs.Tables[this._iCurrentTable].Rows.Count > this._iCurrentRow);
            }
            catch ( IndexOutOfRangeException )
            {
                return false;
            }
        }

        /// <summary>
        /// Return the name of the column at the specified ordinal.
        /// </summary>
        /// <param name="iIndex">Index representing column.</param>
        /// <returns>Name of the column.</returns>
        public virtual string FieldName(int iIndex)
        {
            return this._InternalRs.Tables[this._iCurrentTable].Columns[iIndex].ColumnName;
        }

        /// <summary>
        /// Return the type of a field in the result set.
        /// </summary>
        /// <param name="sField">Column name.</param>
        /// <returns>The type of the data at that column, stored as a .NET type.</returns>
        /// <remarks>This function parses the type from the data within the row, as opposed to the 
        /// metadata for each column. If you need the metadata, call ColumnType.</remarks>
        public virtual Type FieldType(string sField)
        {
            if (null != this._InternalRs && this._InternalRs.Tables.Count > 0)
            {
                // This gets the runtime type of the value in the current row, so a NULL cell
                // reports System.DBNull and not the column type. It throws if the row cursor is
                // past the last row.
                return this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][sField].GetType();
            }
            // Null only when there is no DataSet or it has no tables. A bad column name still
            // throws.
            return null;
        }

        /// <summary>
        /// Return the type of a field in the result set.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>The type of the data at that column, stored as a .NET type.</returns>
        /// <remarks>This function parses the type from the data within the row, as opposed to the 
        /// metadata for each column. If you need the metadata, call ColumnType.</remarks>
        public virtual Type FieldType(int iIndex)
        {
            if (null != this._InternalRs && this._InternalRs.Tables.Count > 0)
            {
                return this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][iIndex].GetType();
            }
            return null;
        }

        /// <summary>
        /// Determine the maximum length of a string column type.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>The maximum length of the string column.</returns>
        public virtual int MaxLength(int iIndex)
        {
            if (null != this._InternalRs && this._InternalRs.Tables.Count > 0)
            {
                // This is DataColumn.MaxLength, which is -1 when no limit was loaded into the
                // schema. The 0 below only means there is no data.
                return this._InternalRs.Tables[this._iCurrentTable].Columns[iIndex].MaxLength;
            }
            return 0;
        }

        /// <summary>
        /// Determine the datatype of a column type.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>The data type of the column.</returns>
        public virtual Type ColumnType(int iIndex)
        {
            if (null != this._InternalRs && this._InternalRs.Tables.Count > 0)
            {
                return this._InternalRs.Tables[this._iCurrentTable].Columns[iIndex].DataType;
            }
            return null;
        }

        #region Schema member access
        /// <summary>
        /// Fetch a property of a specific column within the schema as a string.
        /// </summary>
        /// <param name="ColumnName">Name of the column.</param>
        /// <param name="SchemaParam">Property to retrieve.</param>
        /// <returns>Property; as a string.</returns>
        public virtual string GetSchemaDataString(string ColumnName, string SchemaParam)
        {
            // FindSchemaRow returns null for an unknown column, so this line and the two below
            // then throw NullReferenceException outside the wrapped try block.
            return this.FindSchemaRow(ColumnName)[SchemaParam].ToString();
        }

        /// <summary>
        /// Fetch a property of a specific column within the schema as a bool.
        /// </summary>
        /// <param name="ColumnName">Name of the column.</param>
        /// <param name="SchemaParam">Property to retrieve.</param>
        /// <returns>Property; as a bool.</returns>
        public virtual bool GetSchemaDataBool(string ColumnName, string SchemaParam)
        {
            return DG.Utils.Conversion.General.ConvertToBool(this.FindSchemaRow(ColumnName)[SchemaParam].ToString());
        }

        /// <summary>
        /// Fetch a property of a specific column within the schema as an int.
        /// </summary>
        /// <param name="ColumnName">Name of the column.</param>
        /// <param name="SchemaParam">Property to retrieve.</param>
        /// <returns>Property; as an int.</returns>
        public virtual int GetSchemaDataInt(string ColumnName, string SchemaParam)
        {
            return Convert.ToInt32(this.FindSchemaRow(ColumnName)[SchemaParam].ToString());
        }

        private DataRow FindSchemaRow(string ColumnName)
        {
            DataRow dr = null;
            try
            {
                // Needs a table named "SchemaTable" in the DataSet. If it is missing, the indexer
                // returns null, which throws and is rewrapped below.
                for (int iLoop = 0; iLoop < this._InternalRs.Tables["SchemaTable"].Rows.Count; iLoop++)
                {
                    // Compares against the first column of each schema row, ignoring case through
                    // ToLower. The first match wins.
                    if (this._InternalRs.Tables["SchemaTable"].Rows[iLoop][0].ToString().ToLower() == ColumnName.ToLower())
                    {
                        dr = this._InternalRs.Tables["SchemaTable"].Rows[iLoop];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Wraps any failure during the search, including a missing schema table, into the
                // library's own exception type.
                throw new DG.Exceptions.GeneralException("Could not retrieve data from schema table.", e);
            }

            // Null when no row matched.
            return dr;
        }

        #endregion

        #region Field Value Fetching Methods

        /// <summary>
        /// Return the value into a single field as an object.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a generalised type.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual object FieldValue(string sField)
        {
           // Returns DBNull.Value for a NULL cell and does not convert it. The casting accessors
           // below throw InvalidCastException on that value. Use the NZ variants or
           // FieldValueIsNull first.
           return this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][sField];
        }

        /// <summary>
        /// Return the value into a single field as an object.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a generalised type.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual object FieldValue(int iIndex)
        {
            return this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][iIndex];
        }

        /// <summary>
        /// Does the specified field have a null value? This function exists to allow testing for a db null value
        /// without calling FieldValue within either an NZ call or if statement. i.e. it is less expensive
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>true for db null, otherwise false.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual bool FieldValueIsNull(string sField)
        {
            // DBNull.Value is a singleton, so reference equality is enough here.
            return this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][sField] == System.DBNull.Value;
        }

        /// <summary>
        /// Does the specified field have a null value? This function exists to allow testing for a db null value
        /// without calling FieldValue within either an NZ call or if statement. i.e. it is less expensive
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>true for db null, otherwise false.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual bool FieldValueIsNull(int iIndex)
        {
            return this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][iIndex] == System.DBNull.Value;
        }

        /// <summary>
        /// Return the value of the specified column as an integer.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as an integer.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual int FieldValueInt( int iIndex)
        {
            // A direct unboxing cast: only works when the cell holds a boxed Int32. A smallint,
            // tinyint or bigint column throws InvalidCastException; FieldValueForceInt converts
            // instead.
            return (int)this.FieldValue( iIndex );
        }

        /// <summary>
        /// Return the value of the specified column as an integer.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as an integer.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual int FieldValueInt(string sField)
        {
            return (int)this.FieldValue( sField );
        }

        /// <summary>
        /// Return the value of the specified column as an ID (int).
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as an ID (int).</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual int FieldValueID( int iIndex ) 
        { 
            return (int)this.FieldValue( iIndex ); 
        }

        /// <summary>
        /// Return the value of the specified column as an ID (int).
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as an ID (int).</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual int FieldValueID(string sField) 
        { 
            return (int)this.FieldValue(sField); 
        }

        /// <summary>
        /// Force the return the value into a field as an integer. 
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Converted data within a database cell as an integer.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual int FieldValueForceInt(int iIndex)
        {
            // Convert.ToInt32 accepts other numeric types and numeric strings and rounds fractions
            // to the nearest even number, so 2.5 gives 2 and 3.5 gives 4. DBNull throws
            // InvalidCastException.
            return Convert.ToInt32(this.FieldValue(iIndex));
        }

        /// <summary>
        /// Force the return the value into a field as an integer. 
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Converted data within a database cell as an integer.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual int FieldValueForceInt(string sField)
        {
            return Convert.ToInt32(this.FieldValue(sField));
        }

        /// <summary>
        /// Return the value of the specified column as a string.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a string.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string FieldValueString( int iIndex ) 
        {
            // Non-string cells throw on this cast. NULL also throws, because DBNull is not a
            // string.
            return (string)this.FieldValue( iIndex ); 
        }

        /// <summary>
        /// Return the value of the specified column as a string.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a string.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string FieldValueString(string sField) 
        { 
            return (string)this.FieldValue( sField ); 
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(int iIndex)
        {
            return this.ForceFieldValueStringFormatted(iIndex, DG.Common.Utils.Format.DataFormatHint.Default);
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <param name="hint">Format hint for the object converted.</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(int iIndex, DG.Common.Utils.Format.DataFormatHint hint)
        {
            return DG.Common.Utils.Format.ObjectToString(this.FieldValue(iIndex), hint);
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <param name="fmt">Format provider to use when creating the string.</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(int iIndex, IFormatProvider fmt)
        {
            return this.ForceFieldValueStringFormatted(iIndex, DG.Common.Utils.Format.DataFormatHint.Default, fmt);
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <param name="hint">Format hint for the object converted.</param>
        /// <param name="fmt">Format provider to use when creating the string.</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(int iIndex, DG.Common.Utils.Format.DataFormatHint hint, IFormatProvider fmt)
        {
            return DG.Common.Utils.Format.ObjectToString(this.FieldValue(iIndex), hint, fmt);
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(string sField)
        {
            return this.ForceFieldValueStringFormatted(sField, DG.Common.Utils.Format.DataFormatHint.Default);
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <param name="hint">Format hint for the object converted.</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(string sField, DG.Common.Utils.Format.DataFormatHint hint)
        {
            return DG.Common.Utils.Format.ObjectToString(this.FieldValue(sField), hint);
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <param name="fmt">Format provider to use when creating the string.</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(string sField, IFormatProvider fmt)
        {
            return this.ForceFieldValueStringFormatted(sField, DG.Common.Utils.Format.DataFormatHint.Default, fmt);
        }

        /// <summary>
        /// Fetch the string representation of the value of a specified column.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <param name="hint">Format hint for the object converted.</param>
        /// <param name="fmt">Format provider to use when creating the string.</param>
        /// <returns>Formatted string value.</returns>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual string ForceFieldValueStringFormatted(string sField, DG.Common.Utils.Format.DataFormatHint hint, IFormatProvider fmt)
        {
            return DG.Common.Utils.Format.ObjectToString(this.FieldValue(sField), hint, fmt);
        }


        /// <summary>
        /// Return the value of the specified column as a byte array.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a byte array.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual byte[] FieldValueBinary(string sField)
        {
            return (byte[])this.FieldValue(sField);
        }

        /// <summary>
        /// Return the value of the specified column as a byte array.
        /// </summary>
        /// <param name="iField">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a byte array.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual byte[] FieldValueBinary(int iField)
        {
            return (byte[])this.FieldValue(iField);
        }

        /// <summary>
        /// Return the value of the specified column as the hex string format that SQL expects for binary/image values.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a string.</returns>
        /// <remarks>This is useful for passing the value of an image/blob field to a different command in the 
        /// correct format.</remarks>
        public virtual string FieldValueBinaryToHexString(string sField)
        {
            // BitConverter gives "0A-FF"; removing the dashes and adding the prefix gives
            // "0x0AFF", which is a SQL binary literal. An empty array gives "0x".
            return "0x" + BitConverter.ToString(this.FieldValueBinary(sField)).Replace("-", "");
        }


        /// <summary>
        /// Return the value of the specified column as the hex string format that SQL expects for binary/image values.
        /// </summary>
        /// <param name="iField">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a string.</returns>
        /// <remarks>This is useful for passing the value of an image/blob field to a different command in the 
        /// correct format.</remarks>
        public virtual string FieldValueBinaryToHexString(int iField)
        {
            return "0x" + BitConverter.ToString(this.FieldValueBinary(iField)).Replace("-", "");
        }

        /// <summary>
        /// Return the value of the specified column as a bool.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a bool.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual bool FieldValueBool(int iIndex)
        {
            // This index overload unboxes and needs a bit column. The name overload below uses
            // Convert.ToBoolean, which also takes numbers and "True"/"False" strings, so the two
            // overloads accept different inputs.
            return (bool)this.FieldValue(iIndex);
        }

        /// <summary>
        /// Return the value of the specified column as a bool.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a bool.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual bool FieldValueBool(string sField)
        {
            return Convert.ToBoolean(this.FieldValue(sField));
        }

        /// <summary>
        /// Return the value of the specified column as a DateTime.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a DateTime.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual DateTime FieldValueDateTime(int iIndex)
        {
            return (DateTime)this.FieldValue(iIndex);
        }

        /// <summary>
        /// Return the value of the specified column as a DateTime.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a DateTime.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual DateTime FieldValueDateTime(string sField)
        {
            return (DateTime)this.FieldValue(sField);
        }

        /// <summary>
        /// Return the value of the specified column as a float.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a float.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual float FieldValueSingle(int iIndex)
        {
            return Convert.ToSingle(this.FieldValue(iIndex));
        }

        /// <summary>
        /// Return the value of the specified column as a float.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a float.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual float FieldValueSingle(string sField)
        {
            return Convert.ToSingle(this.FieldValue(sField));
        }

        /// <summary>
        /// Return the value of the specified column as a double.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a double.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual double FieldValueDouble(int iIndex)
        {
            return Convert.ToDouble(this.FieldValue(iIndex));
        }

        /// <summary>
        /// Return the value of the specified column as a double.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a double.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual double FieldValueDouble(string sField)
        {
            return Convert.ToDouble(this.FieldValue(sField));
        }

        /// <summary>
        /// Return the value of the specified column as a currency
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>Data within a database cell as a currency.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual currency FieldValueCurrency(int iIndex)
        {
            // Goes through double, so a decimal cell can lose digits beyond about 15 significant
            // figures before the currency cast.
            return (currency)Convert.ToDouble(this.FieldValue(iIndex));
        }

        /// <summary>
        /// Return the value of the specified column as a currency.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a currency.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        /// <exception cref="System.IndexOutOfRangeException" />
        public virtual currency FieldValueCurrency(string sField)
        {
            return (currency)Convert.ToDouble(this.FieldValue(sField));
        }

        #endregion

        #region NZ Field Value Fetching Methods

        /// <summary>
        /// Return the value of the specified column as an int as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual int NZFieldValueInt( int iIndex )
        {
            // Unboxing to int works for NULL only when the column type is Int32. For Int16 or Byte
            // columns NZ boxes an int 0, but a non-null value stays Int16 or Byte and this cast
            // throws.
            return (int)this.NZFieldValue(iIndex);
        }

        /// <summary>
        /// Return the value of the specified column as an int as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual int NZFieldValueInt( string sField )
        {
            return (int)this.NZFieldValue(sField);
        }

        /// <summary>
        /// Force the return the value into a field as an integer.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        public virtual int NZFieldValueForceInt( int iIndex )
        {
            return Convert.ToInt32(this.NZFieldValue( iIndex ));
        }

        /// <summary>
        /// Force the return the value into a field as an integer.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        public virtual int NZFieldValueForceInt( string sField )
        {
            return Convert.ToInt32(this.NZFieldValue( sField ));
        }

        /// <summary>
        /// Return the value of the specified column as an ID (int) as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual int NZFieldValueID( int iIndex )
        {
            return (int)this.NZFieldValue(iIndex);
        }

        /// <summary>
        /// Return the value of the specified column as an ID (int) as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual int NZFieldValueID( string sField )
        {
            return (int)this.NZFieldValue( sField );
        }

        /// <summary>
        /// Return the value of the specified column as a string as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual string NZFieldValueString( int iIndex )
        {
            // Because NZ gives "" for a NULL string column, this never returns null. A non-string
            // value is turned into text through ToString.
            return this.NZFieldValue( iIndex ).ToString();
        }

        /// <summary>
        /// Return the value of the specified column as a string as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual string NZFieldValueString( string sField )
        {
            return this.NZFieldValue( sField ).ToString();
        }

        /// <summary>
        /// Return the value of the specified column as the hex string format that SQL expects for binary/image values as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, an empty string is returned.</returns>
        public virtual string NZFieldValueBinaryToHexString(string sField)
        {
            // Checks for NULL first, because the byte[] cast below throws on DBNull.
            if (this.FieldValueIsNull(sField))
            {
                return "";
            }
            return "0x" + BitConverter.ToString((byte[])this.FieldValue(sField)).Replace("-", "");
        }


        /// <summary>
        /// Return the value of the specified column as the hex string format that SQL expects for binary/image values as per the contained rules.
        /// </summary>
        /// <param name="iField">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, an empty string is returned.</returns>
        public virtual string NZFieldValueBinaryToHexString(int iField)
        {
            if (this.FieldValueIsNull(iField))
            {
                return "";
            }
            return "0x" + BitConverter.ToString((byte[])this.FieldValue(iField)).Replace("-", "");
        }

        /// <summary>
        /// Return the value of the specified column as a bool as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual bool NZFieldValueBool( int iIndex )
        {
            // A NULL column of a type not listed in NZ comes back as int 0, and unboxing that to
            // bool throws.
            return (bool)this.NZFieldValue( iIndex );
        }

        /// <summary>
        /// Return the value of the specified column as a bool as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual bool NZFieldValueBool( string sField )
        {
            return (bool)this.NZFieldValue( sField );
        }

        /// <summary>
        /// Return the value of the specified column as a DateTime as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual DateTime NZFieldValueDateTime( int iIndex )
        {
            // A NULL date gives DateTime.MinValue (year 1), not the SQL datetime minimum. Compare
            // against DateTime.MinValue to detect a missing date.
            return (DateTime)this.NZFieldValue( iIndex );
        }

        /// <summary>
        /// Return the value of the specified column as a DateTime as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual DateTime NZFieldValueDateTime( string sField )
        {
            return (DateTime)this.NZFieldValue( sField );
        }

        /// <summary>
        /// Return the value of the specified column as a double as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual double NZFieldValueDouble( int iIndex )
        {
            return Convert.ToDouble(this.NZFieldValue( iIndex ));
        }

        /// <summary>
        /// Return the value of the specified column as a double as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual double NZFieldValueDouble( string sField )
        {
            return Convert.ToDouble(this.NZFieldValue( sField ));
        }

        /// <summary>
        /// Return the value of the specified column as a long as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual long NZFieldValueLong(string sField)
        {
            return Convert.ToInt64(this.NZFieldValue(sField));
        }

        /// <summary>
        /// Return the value of the specified column as a currency as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        public virtual currency NZFieldValueCurrency(int iIndex)
        {
            return (currency)Convert.ToDouble(this.NZFieldValue(iIndex));
        }

        /// <summary>
        /// Return the value of the specified column as a currency.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>Data within a database cell as a currency.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        public virtual currency NZFieldValueCurrency(string sField)
        {
            return (currency)Convert.ToDouble(this.NZFieldValue(sField));
        }

        /// <summary>
        /// Return the value into a single field as an object as per the contained rules.
        /// </summary>
        /// <param name="iIndex">Zero based index of the column.</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        public virtual object NZFieldValue( int iIndex )
        {
            // The column index is passed along so that NZ can pick its default from the column's
            // declared DataType when the cell is NULL.
            return this.NZ(this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][iIndex], iIndex);
        }

        /// <summary>
        /// Return the value of the specified column as an object as per the contained rules.
        /// </summary>
        /// <param name="sField">Column name (either case sensitive / insensitive).</param>
        /// <returns>If the underlying value is database NULL, then a default value for the column type will be provided.</returns>
        /// <remarks>If the value cannot be converted, then an exception will occur.</remarks>
        public virtual object NZFieldValue(string sField)
        {
            return this.NZ(this._InternalRs.Tables[this._iCurrentTable].Rows[this._iCurrentRow][sField], sField);
        }

        /// <summary>
        /// De facto standard null handling routine.
        /// </summary>
        /// <param name="o">Native .NET object.</param>
        /// <param name="colIndex">Column; can be a string or int.</param>
        /// <returns>Processed native .NET object.</returns>
        private object NZ(object o, object colIndex)
        {
            // Non-null values come back unchanged, with their own boxed type. The defaults below
            // are only used for DBNull.
            if((System.DBNull.Value != o))
            {
                return o;
            }
            int colInt;
            // Tells an ordinal from a name by the boxed runtime type, so only an int index counts
            // as an ordinal.
            if(colIndex.GetType().FullName == "System.Int32")
            {
                colInt = (int)colIndex;
            }
            else
            {
                // IndexOf gives -1 for an unknown name. The column lookup then throws, but only
                // for NULL cells, because non-null values have already returned.
                colInt = this._InternalRs.Tables[this._iCurrentTable].Columns.IndexOf((string)colIndex);
            }
            // The default's boxed type does not always match the column type. Int16 and Byte give
            // int 0, and Decimal gives double 0.0. Direct casts in the callers depend on this.
            switch(this._InternalRs.Tables[this._iCurrentTable].Columns[colInt].DataType.FullName)
            {
                case "System.Int32":
                    return 0;
                case "System.Int16":
                    return 0;
                case "System.Byte":
                    return 0;
                case "System.String":
                    return "";
                case "System.DateTime":
                    return DateTime.MinValue;
                case "System.Decimal":
                    return 0.0;
                case "System.Double":
                    return 0.0;
                case "System.Single":
                    return 0.0F;
                case "System.Boolean":
                    return false;
                // Any other column type, such as Int64, Guid or byte[], gets an int 0 when NULL.
                default:
                    return 0;
            }
        }

        #endregion

        #endregion
    }
}
