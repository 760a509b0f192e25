/*
 * Tests the public API's status and echo calls and the gate every call passes. That gate is a
 * company connection, then Authorize on fields, version and password, CheckRights on a user's
 * rights to a secured object, and CheckLock on records checked out under a lease. Each test opens
 * a connection in the constructor and closes it in Dispose. AddUser writes a user whose stored
 * hash is built from a per-user salt and the password.
 */
using System;
using DG.Common;
using DG.LM;
using PublicAPI;
using WSObjects;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Public API: server status, echo and the sign-in gate (company, version, password, licence,
    /// rights, record locks). Users api5001…, leases and records 5001….
    /// </summary>
    public class ApiGateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test runs on its own connection to
        /// DGCompany, closed again in Dispose.
        /// </summary>
        public ApiGateTests()
        {
            WS_Utils.CreateConnection("DGCompany");
        }

        public void Dispose()
        {
            WS_Utils.CloseConnection();
        }

        private static AuthInfo Auth(string sUser, string sPassword, string sVersion = "8.1.0.0")
        {
            return new AuthInfo { User = sUser, Password = sPassword, CompanyID = "DGCompany", Version = sVersion };
        }

        private static void AddUser(string sUser, string sPassword)
        {
            // The salt is 'salt' followed by the user ID, and the hash is computed over that salt
            // and the password.
            TestDb.Exec("INSERT INTO CoUsers (UserID, UserName, PasswordSalt, PasswordHash) VALUES ('" + sUser + "', 'Pat " + sUser
                + "', 'salt" + sUser + "', '" + DGProtectedData.HashValue("salt" + sUser, sPassword) + "')");
        }

        private static string Refusal(Action a)
        {
            // Returns the message of whatever exception the action throws; the test fails if it
            // throws none.
            return Assert.ThrowsAny<Exception>(a).Message;
        }

        [Fact]
        public void ServerStatusShowsTheDatabaseTimeAndTestWSAddsOne()
        {
            DGAPIService svc = new DGAPIService();
            // The date is formatted with the current culture's short pattern, and the trailing
            // space ends it so a longer value cannot match.
            Assert.Contains("SQL Server connection established.  Current database time is " + DateTime.Today.ToString("d") + " ", svc.getServerStatus());
            Assert.Equal("42", svc.testWS(41));
        }

        [Fact]
        public void AMethodCalledByAKnownUserEndsInTheLicenceRefusal()
        {
            AddUser("api5001", "secret");
            // A known user with the right password gets past authorization, so the refusal comes
            // from the licence check.
            Assert.Equal("Unable to load license key.  Be sure you have a current software license key installed.",
                Refusal(() => new DGAPIService().getPONumberList(Auth("api5001", "secret"), "", "")));
        }

        [Fact]
        public void AnUnknownCompanyIsRefused()
        {
            Assert.Equal("Company NoSuchCo does not exist or is not accessible.", Refusal(() => WS_Utils.CreateConnection("NoSuchCo")));
        }

        [Fact]
        public void AuthorizeRefusesMissingFieldsAnotherVersionAndAWrongPassword()
        {
            AddUser("api5002", "secret");
            Assert.Contains("Some values are missing", Refusal(() => WS_Utils.Authorize(Auth("api5002", ""), Features.EnputaPRO)));
            Assert.Equal("This version of DBC, 8.2.0, is not compatible with eautomate database version 8.1.0.",
                Refusal(() => WS_Utils.Authorize(Auth("api5002", "secret", "8.2.0.0"), Features.EnputaPRO)));
            // The password match is case-sensitive, and an unknown user gets the same message as a
            // wrong password.
            Assert.Equal("Not authorized.  Incorrect user or password.", Refusal(() => WS_Utils.Authorize(Auth("api5002", "Secret"), Features.EnputaPRO)));
            Assert.Equal("Not authorized.  Incorrect user or password.", Refusal(() => WS_Utils.Authorize(Auth("api5099", "secret"), Features.EnputaPRO)));
        }

        [Fact]
        public void CheckRightsAllowsAGrantedRightAndRefusesAnother()
        {
            TestDb.Exec("INSERT INTO CoUserRights (UserID, SecuredObjectID, Rights) VALUES ('api5003', 'POOrders', 5)");
            // A granted right returns without throwing. The user has no row for POReceipts, so
            // that check throws with a message naming the right needed.
            WS_Utils.CheckRights("POOrders", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth("api5003", "x"));
            Assert.Equal("Insufficient rights for requested action.  (note: you need edit rights to Purchase Order Receipts to perform the requested action.)",
                Refusal(() => WS_Utils.CheckRights("POReceipts", WS_Utils.CO_RIGHTS_ENUM.Edit, Auth("api5003", "x"))));
        }

        [Fact]
        public void CheckLockReportsARecordCheckedOutByAnotherUserUntilTheLeaseExpires()
        {
            AddUser("api5004", "secret");
            TestDb.Exec("INSERT INTO CoSystem..LMLS (LeaseID, UserID, CompanyID, ExpireTime) VALUES (5004, 'api5004', 'DGCompany', '2999-01-01'), (5005, 'api5004', 'DGCompany', '2001-01-01')");
            TestDb.Exec("INSERT INTO CoSystem..CoCheckOuts (LeaseID, Module, RecordID, CreateDate) VALUES (5004, 2, 5004, '2026-01-02 03:04:05'), (5005, 2, 5005, '2001-01-01')");
            LockInfo li = new LockInfo(2, 5004, "DGCompany");
            // Lease 5004 expires far ahead, so record 5004 is locked, and the message gives the
            // user's name from CoUsers and the checkout time. Lease 5005 has expired, so its
            // record reads unlocked.
            new WS_Utils().CheckLock(ref li);
            Assert.Equal(1, li.iLocked);
            Assert.Equal("The purchase order is currently in use in e-automate\r\nUser: Pat api5004\r\nSince: " + new DateTime(2026, 1, 2, 3, 4, 5), li.LockMessage);
            li = new LockInfo(2, 5005, "DGCompany");
            new WS_Utils().CheckLock(ref li);
            Assert.Equal(0, li.iLocked);
        }
    }
}
