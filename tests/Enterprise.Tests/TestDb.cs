using System.Configuration;
using DG.DB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// The test database: the company database behind the SQL Server stand-in that ./run.sh test
    /// starts. Each test inserts the rows it needs.
    /// </summary>
    internal static class TestDb
    {
        public static void OpenCompany()
        {
            Connection.OpenConnection(ConfigurationManager.AppSettings["DatabaseServer"], ConfigurationManager.AppSettings["DatabaseName"],
                ConfigurationManager.AppSettings["DatabaseUser"], "dgweb", "Enterprise.Tests");
        }

        public static void Exec(string sql)
        {
            Connection.ExecuteSQLString(sql);
        }
    }
}
