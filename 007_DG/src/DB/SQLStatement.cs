namespace DG.DB
{
    /// <summary>
    /// A statement on one table, limited by Where (an SQLString with its own placeholders).
    /// </summary>
    public class SQLStatement
    {
        public enum StatementType
        {
            Delete
        }

        public string Table { get; set; }

        public SQLString Where { get; } = new SQLString();

        public SQLStatement()
        {
        }

        public SQLStatement(string table)
        {
            Table = table;
        }

        /// <summary>
        /// The SQL text of the statement; a statement with no Where applies to every row.
        /// </summary>
        public string getSQLString(StatementType type)
        {
            string where = Where.getSQLString();
            return "DELETE FROM " + Table + (where.Trim().Length > 0 ? " WHERE " + where : "");
        }
    }
}
