/*
 * Checks that the MSSQL factory path reports an unreachable server as a plain Exception with a
 * fixed message prefix.
 */
using System;
using Bralezo.DBHelper.SimpleDBH;
using Xunit;

namespace Bralezo.Tests
{
    public class SqlServerTests
    {
        [Fact]
        public void ClosedPortThrows()
        {
            // Port 1 on the loopback address is expected to refuse, and Connect Timeout=2 keeps
            // the failure short.
            Exception ex = Assert.Throws<Exception>(() => DBA.GetDatabaseInstance(DatabaseType.MSSQL,
                "Data Source=127.0.0.1,1;Initial Catalog=test;User ID=sa;Password=x;Connect Timeout=2"));
            Assert.StartsWith("Can not connection for the database", ex.Message);
        }
    }
}
