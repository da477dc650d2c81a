/*
 * Tests DB.checkValidLogin against the SqlServerStandIn servers. They check the pipe-delimited
 * result, the empty string for refused logins and the "Error: " prefix for failures.
 */
using Xunit;

namespace MS_Startup.Tests
{
    public class DBTests : IClassFixture<SqlServerStandIn>
    {
        private readonly SqlServerStandIn oSql;
        /// <summary>
        /// These are the same credentials the servers were started with, so the test logins can
        /// connect.
        /// </summary>
        private const string sCredentials = SqlServerStandIn.sCredentials;

        public DBTests(SqlServerStandIn oSql)
        {
            this.oSql = oSql;
        }

        [Fact]
        public void Login_GivesSiteAdminsAndMapStationUsersTheirLoginID()
        {
            // The result fields are the login, a numeric field, the site-admin flag, and then the
            // SQL credentials echoed back.
            Assert.Equal("MASTER|||1|||1|||" + sCredentials, DB.checkValidLogin("MASTER", "master1", oSql.sServer, "GoldMine", sCredentials));
            Assert.Equal("JSMITH|||2|||0|||" + sCredentials, DB.checkValidLogin("JSMITH", "js-pass", oSql.sServer, "GoldMine", sCredentials));
            Assert.Equal("", DB.checkValidLogin("BDOE", "bd-pass", oSql.sServer, "GoldMine", sCredentials));    // no permission 1032
            Assert.Equal("", DB.checkValidLogin("JSMITH", "master1", oSql.sServer, "GoldMine", sCredentials));
        }

        [Fact]
        public void Login_OnADatabaseOlderThanGoldMine11SP3_AcceptsExistingUsersWhosePasswordIsTheLogin()
        {
            // On the older database, a login is accepted only when the user exists and the
            // password equals the login. The second field is then 0.
            Assert.Equal("JSMITH|||0|||0|||" + sCredentials, DB.checkValidLogin("JSMITH", "JSMITH", oSql.sOlderServer, "GoldMine", sCredentials));
            Assert.Equal("siteadmin|||0|||1|||" + sCredentials, DB.checkValidLogin("siteadmin", "siteadmin", oSql.sOlderServer, "GoldMine", sCredentials));
            Assert.Equal("", DB.checkValidLogin("JSMITH", "js-pass", oSql.sOlderServer, "GoldMine", sCredentials));
            Assert.Equal("", DB.checkValidLogin("NOBODY", "NOBODY", oSql.sOlderServer, "GoldMine", sCredentials));
            // only a missing vuLoginInfo means an older database: another error is not taken for one
            Assert.StartsWith("Error: Invalid column name", DB.checkValidLogin("JSMITH", "JSMITH", oSql.sFailingServer, "GoldMine", sCredentials));
        }

        [Fact]
        public void Login_WithWrongSqlCredentials_IsAConnectionError()
        {
            // Bad SQL credentials fail at connection time and return an error string, not an
            // exception or an empty result.
            Assert.StartsWith("Error: Database connection failed:", DB.checkValidLogin("MASTER", "master1", oSql.sServer, "GoldMine", "UID=msuser;PWD=wrong"));
        }
    }
}
