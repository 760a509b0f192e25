using System;
using System.Globalization;
using System.Text;
using DG.DB.Utils;

namespace DG.DB
{
    /// <summary>
    /// SQL text with [@Name] placeholders. Each add* call replaces every placeholder of that name
    /// with the value as an SQL literal; addPreparedString puts the text in as it is (for table
    /// and column names).
    /// </summary>
    public class SQLString
    {
        private readonly StringBuilder _sql = new StringBuilder();

        public SQLString()
        {
        }

        public SQLString(string sql)
        {
            _sql.Append(sql);
        }

        public void Append(string sql)
        {
            _sql.Append(sql);
        }

        public void Reset()
        {
            _sql.Length = 0;
        }

        /// <summary>
        /// Values go into the text as they are added, so there are none kept to reset.
        /// </summary>
        public void ResetParams()
        {
        }

        public string getSQLString()
        {
            return _sql.ToString();
        }

        public override string ToString()
        {
            return getSQLString();
        }

        private void Replace(string sName, string sLiteral)
        {
            if (!sName.StartsWith("@"))
            {
                sName = "@" + sName;
            }
            _sql.Replace("[" + sName + "]", sLiteral);
        }

        public void addPreparedString(string sName, string sValue)
        {
            Replace(sName, sValue);
        }

        public void addString(string sName, string sValue)
        {
            Replace(sName, Basic.SQLQuotedString(sValue));
        }

        public void addInt(string sName, int iValue)
        {
            Replace(sName, iValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// An ID of Basic.IDNull goes in as NULL.
        /// </summary>
        public void addID(string sName, int iValue)
        {
            Replace(sName, iValue == Basic.IDNull ? "NULL" : iValue.ToString(CultureInfo.InvariantCulture));
        }

        public void addBool(string sName, bool bValue)
        {
            Replace(sName, bValue ? "1" : "0");
        }

        public void addDateTime(string sName, DateTime dtValue)
        {
            Replace(sName, Basic.SQLQuotedDateString(dtValue));
        }
    }
}
