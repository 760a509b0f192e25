/*
 * Checks the in-memory side of the data layer with no database: a Results over a hand-built
 * DataSet is walked row by row and table by table. A Command's ZN adders are checked for which
 * values become nulls, and an SQLString's bracketed placeholders are filled as SQL literals.
 */
using System;
using System.Data;
using DG.DB;
using DG.DB.Utils;
using Xunit;

namespace Enterprise.Tests
{
    public class DataLayerTests
    {
        /// <summary>
        /// Two tables act as two result sets: Table holds one full row and one all-null row, and
        /// Table1 holds a single decimal.
        /// </summary>
        private static Results TwoTables()
        {
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add("Table");
            t.Columns.Add("ID", typeof(int));
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("When", typeof(DateTime));
            t.Rows.Add(1, "one", new DateTime(2026, 1, 2));
            t.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);
            DataTable t2 = ds.Tables.Add("Table1");
            t2.Columns.Add("Total", typeof(decimal));
            t2.Rows.Add(12.5m);
            // Results reads straight from the DataSet placed in _InternalRs, so these tests need
            // no connection.
            return new Results { _InternalRs = ds };
        }

        [Fact]
        public void ResultsWalkRowsAndTablesAndGiveNZDefaultsForNull()
        {
            Results rs = TwoTables();
            Assert.True(rs.HasMoreRecords());
            // The lowercase "id" still finds the ID column.
            Assert.Equal(1, rs.FieldValueInt("id"));
            Assert.Equal("one", rs.FieldValueString("Name"));
            rs.MoveNext();
            Assert.True(rs.FieldValueIsNull("ID"));
            // On a null field the NZ readers give the type's empty value (0, "" and
            // DateTime.MinValue here), while the plain string reader below throws
            // InvalidCastException.
            Assert.Equal(0, rs.NZFieldValueInt("ID"));
            Assert.Equal("", rs.NZFieldValueString("Name"));
            Assert.Equal(DateTime.MinValue, rs.NZFieldValueDateTime("When"));
            Assert.Throws<InvalidCastException>(() => rs.FieldValueString("Name"));
            rs.MoveNext();
            // Stepping past the second row ends the table. NextResults then moves to Table1 and
            // returns true, and it returns false once no table is left.
            Assert.False(rs.HasMoreRecords());
            Assert.True(rs.NextResults());
            Assert.Equal(12.5m, (decimal)rs.FieldValueCurrency("Total"));
            Assert.False(rs.NextResults());
        }

        [Fact]
        public void CommandZNCallsSendEmptyValuesAsNull()
        {
            Command cmd = new Command();
            cmd.SetProcedure("p");
            // The ZN adders send 0, "", false and DateTime.MinValue as null. So @i, @s, @b and @d
            // are null, while @j and the plain AddInt @k keep their values.
            cmd.AddZNInt("@i", 0);
            cmd.AddZNString("@s", "");
            cmd.AddZNBool("@b", false);
            cmd.AddZNInt("@j", 7);
            cmd.AddInt("@k", 0);
            cmd.AddZNDate("@d", DateTime.MinValue);
            Assert.True(cmd.ParameterIsNull("@i"));
            Assert.True(cmd.ParameterIsNull("@s"));
            Assert.True(cmd.ParameterIsNull("@b"));
            Assert.False(cmd.ParameterIsNull("@j"));
            Assert.False(cmd.ParameterIsNull("@k"));
            Assert.Equal(0, cmd.NZParameterInt("@i"));
            Assert.Equal("EXECUTE p @i=Null, @s='', @b=NULL, @j=7, @k=0, @d=NULL", cmd.getSQLString());
        }

        [Fact]
        public void SQLStringFillsPlaceholdersAsLiterals()
        {
            SQLString q = new SQLString("SELECT [@Col] FROM T WHERE Name = [@Name] AND ID = [@ID] AND Parent = [@Parent] AND A = [@A] AND D = [@D]");
            // addPreparedString puts its text in unquoted, so it can name a column. addString
            // quotes its text and doubles any embedded quote, and addID writes NULL for
            // Basic.IDNull. A bool becomes 1, and a date is written as 'yyyy-MM-dd HH:mm:ss.fff'.
            q.addPreparedString("@Col", "Description");
            q.addString("@Name", "O'Brien");
            q.addInt("@ID", 42);
            q.addID("@Parent", Basic.IDNull);
            q.addBool("@A", true);
            q.addDateTime("@D", new DateTime(2026, 3, 4, 5, 6, 7));
            Assert.Equal("SELECT Description FROM T WHERE Name = 'O''Brien' AND ID = 42 AND Parent = NULL AND A = 1 AND D = '2026-03-04 05:06:07.000'",
                q.getSQLString());
        }
    }
}
