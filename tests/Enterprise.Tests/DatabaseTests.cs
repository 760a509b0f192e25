/*
 * Runs the data layer against a live company database. xUnit builds a new instance for each test,
 * so the constructor opens the company connection and empties DbTestRows before every test, and
 * Dispose closes the connection afterwards. The tests cover a stored procedure with several result
 * sets and an output parameter, SQLString text run with its literals, single-value lookups, nested
 * transactions and a failing statement.
 */
using System;
using System.Data.SqlClient;
using DG.DB;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The data layer against the database: SQL Server's stand-in over MariaDB (./run.sh test).
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        public DatabaseTests()
        {
            TestDb.OpenCompany();
            TestDb.Exec("DELETE FROM DbTestRows");
        }

        public void Dispose()
        {
            Connection.CloseConnection();
        }

        [Fact]
        public void StoredProcedureGivesEveryResultSetAndItsOutputParameter()
        {
            TestDb.Exec("INSERT INTO DbTestRows VALUES (1, 'apple'), (2, 'apricot'), (3, 'banana')");
            Command cmd = new Command();
            cmd.SetProcedure("DbTest_List");
            cmd.AddString("@Prefix", "ap");
            // @TotalCount comes back on cmd itself and is read only after the result sets have
            // been walked.
            cmd.AddInt("@TotalCount", 0, Command.ParameterDirection.OUT);
            Assert.True(Connection.ExecuteCommandWithRs(cmd, out Results rs));
            // Of the three rows, only apple and apricot start with "ap". The second result set
            // carries a Total of 3.
            Assert.Equal(2, rs.RecordCount());
            Assert.Equal("apple", rs.FieldValueString("Name"));
            rs.MoveNext();
            Assert.Equal("apricot", rs.FieldValueString("Name"));
            Assert.True(rs.NextResults());
            Assert.Equal(3, rs.FieldValueInt("Total"));
            Assert.Equal(2, cmd.ParameterInt("@TotalCount"));
            Connection.CloseResults(rs);

            Command third = new Command();
            third.SetProcedure("DbTest_Third");
            third.AddDecimal("@Amount", 10m, Command.ParameterDirection.IN);
            // The expected 3.3333 has four decimal places, matching the 4 given with this output
            // parameter.
            third.AddDecimal("@Third", 0m, 4, 19, Command.ParameterDirection.OUT);
            Connection.ExecuteCommand(third);
            Assert.Equal(3.3333m, third.ParameterDecimal("@Third"));
        }

        [Fact]
        public void SQLStringTextRunsWithItsLiterals()
        {
            SQLString q = new SQLString("INSERT INTO DbTestRows (ID, Name) VALUES ([@ID], [@Name])");
            q.addInt("@ID", 7);
            q.addString("@Name", "O'Hara");
            // ExecuteSQLString returns the number of rows affected. addString doubled the quote in
            // the name, so the stored name reads back unchanged.
            Assert.Equal(1, Connection.ExecuteSQLString(q));
            SQLString s = new SQLString("SELECT Name FROM DbTestRows WHERE ID = [@ID]");
            s.addInt("@ID", 7);
            Assert.Equal("O'Hara", Connection.GetSingleDBValueString(s.getSQLString()));
            // With no row for ID 8, the NZ lookup gives 0 while the plain lookup throws
            // GeneralException.
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("ID", "DbTestRows", "ID = 8"));
            Assert.Throws<DG.Exceptions.GeneralException>(() => Connection.GetSingleDBValueInt("ID", "DbTestRows", "ID = 8"));
        }

        [Fact]
        public void RolledBackTransactionLeavesNoRowAndNestedCommitWaitsForTheOutermost()
        {
            bool started = false;
            // The flag that BeginTrans fills in is handed on to RollbackTrans, and after the
            // rollback row 10 is gone.
            Connection.BeginTrans("outer", ref started);
            TestDb.Exec("INSERT INTO DbTestRows VALUES (10, 'ten')");
            Connection.RollbackTrans("outer", started);
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "DbTestRows", "ID = 10"));

            Connection.BeginTrans("a");
            Connection.BeginTrans("b");
            TestDb.Exec("INSERT INTO DbTestRows VALUES (11, 'eleven')");
            // Committing the inner "b" does not keep row 11: rolling back the outer "a" still
            // removes it.
            Connection.CommitTrans("b");
            Connection.RollbackTrans("a");
            Assert.Equal(0, Connection.GetSingleDBValueNZInt("COUNT(*)", "DbTestRows", "ID = 11"));
        }

        [Fact]
        public void FailingStatementRaisesAndTheConnectionStaysUsable()
        {
            Assert.Throws<SqlException>(() => TestDb.Exec("SELECT NoSuchColumn FROM DbTestRows"));
            // After the SqlException the same connection still runs a query. The constructor
            // emptied DbTestRows, so the call finds no rows and returns false.
            Assert.False(Connection.ExecuteSQLStringWithRs("SELECT ID FROM DbTestRows", out Results rs));
        }
    }
}
