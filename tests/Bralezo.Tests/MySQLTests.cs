/*
 * Integration tests for the MySQL helper against the server whose connection string is in
 * BRALEZO_MYSQL. xUnit creates a new instance for every test, so the constructor drops and
 * recreates t_news, each test starts from an empty table, and Dispose releases the helper
 * afterwards. The tests cover plain and parameterized commands and paged queries. They also cover
 * commit, rollback and a lost connection, bulk insert, a stored procedure with an output
 * parameter, and the helper's type mapping, factory, row filtering, random numbers, CSV export and
 * disposal.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Bralezo.DBHelper.SimpleDBH;
using MySql.Data.MySqlClient;
using Xunit;

namespace Bralezo.Tests
{
    public class MySQLTests : IDisposable
    {
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("BRALEZO_MYSQL");
        private readonly MySQL db;

        public MySQLTests()
        {
            db = new MySQL(ConnectionString);
            db.Command("DROP TABLE IF EXISTS t_news");
            db.Command("CREATE TABLE t_news (id INT, title VARCHAR(50)) DEFAULT CHARSET=utf8mb4");
        }

        public void Dispose()
        {
            db.Dispose();
        }

        private void InsertThreeRows()
        {
            db.Command("INSERT INTO t_news VALUES (1,'a'),(2,'b'),(3,'c')");
        }

        [Fact]
        public void BadPasswordThrows()
        {
            string bad = new MySqlConnectionStringBuilder(ConnectionString) { Password = "wrong" }.ConnectionString;
            // Assert.Throws matches only the exact type, so the constructor must wrap the driver's
            // failure in a plain Exception. That it throws at all shows the constructor reaches
            // the server.
            Exception ex = Assert.Throws<Exception>(() => new MySQL(bad));
            Assert.StartsWith("Can not connection for the database (MySql)", ex.Message);
        }

        [Fact]
        public void InsertAndUpdateWithAndWithoutParameters()
        {
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title|STR" }, new object[] { 1, "新闻" }));
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 2, "plain" }, false));
            // A column without "|TYPE" binds as well as a typed one; each of these calls changes
            // exactly one row.
            Assert.Equal(1, db.Update("t_news", new[] { "title" }, new object[] { "更新" }, "id=2"));
            Assert.Equal(1, db.Update("t_news", new[] { "title|STR" }, new object[] { "two" }, "id=1", false));

            DataTable table = db.GetDataTable("SELECT id, title FROM t_news ORDER BY id");
            Assert.Equal(new object[] { "two", "更新" }, table.Rows.Cast<DataRow>().Select(r => r["title"]).ToArray());
            // An empty condition is expected to update every row, so both rows count.
            Assert.Equal(2, db.Update("t_news", new[] { "title" }, new object[] { "all" }, ""));
        }

        [Fact]
        public void CommandReturnsAffectedRows()
        {
            InsertThreeRows();
            // Only ids 1 and 2 satisfy id<3, giving 2.
            Assert.Equal(2, db.Command("UPDATE t_news SET title='x' WHERE id<3"));
            // The name "id|INT" binds the @id placeholder, so only the row with id 3 is deleted.
            Assert.Equal(1, db.Command("DELETE FROM t_news WHERE id=@id", new[] { "id|INT" }, new object[] { 3 }));
        }

        [Fact]
        public void QueriesWithAndWithoutParametersAndPaging()
        {
            InsertThreeRows();
            const string all = "SELECT id, title FROM t_news ORDER BY id";
            const string above = "SELECT id, title FROM t_news WHERE id>@id ORDER BY id";
            Assert.Equal(3, db.Search(all).Tables[0].Rows.Count);
            Assert.Equal(2, db.Search(above, new[] { "id" }, new object[] { 1 }).Tables[0].Rows.Count);
            // Skipping one row and keeping one returns the second of a, b, c.
            Assert.Equal("b", db.GetDataTable(all, 1, 1).Rows[0]["title"]);
            // id>1 leaves b and c. Skipping one gives c, and a page size larger than what remains
            // is allowed.
            Assert.Equal("c", db.GetDataTable(above, new[] { "id" }, new object[] { 1 }, 1, 5).Rows[0]["title"]);
            Assert.Equal("a", db.GetDataRow(all)["title"]);
            Assert.Equal("b", db.GetDataRow(above, new[] { "id" }, new object[] { 1 })["title"]);
            Assert.Null(db.GetDataRow("SELECT id FROM t_news WHERE id>9"));
            Assert.Equal(3, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
            Assert.Equal(1, db.GetRecordCount("SELECT COUNT(*) FROM t_news WHERE id>@id", new[] { "id" }, new object[] { 2 }));
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            db.BeginTransaction();
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "gone" });
            db.RollbackTransaction();
            db.Close();
            // A count of 0 shows the insert made inside the rolled-back transaction was undone.
            Assert.Equal(0, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));

            db.Open();
            db.BeginTransaction();
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "kept" });
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 2, "kept" }, false);
            db.CommitTransaction();
            db.Close();
            // Both inserts, including the one with the extra false argument, are committed.
            Assert.Equal(2, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
        }

        [Fact]
        public void LostConnectionFailsCommitAndRollback()
        {
            // With pooling off, the session killed below is not kept in a connection pool.
            using (MySQL lost = new MySQL(ConnectionString + ";Pooling=false"))
            {
                lost.BeginTransaction();
                lost.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "lost" });
                using (MySqlConnection other = new MySqlConnection(ConnectionString))
                {
                    other.Open();
                    // A second connection kills this session's server thread, so the transaction
                    // can neither commit nor roll back and both calls must throw.
                    new MySqlCommand("KILL " + lost.conn.ServerThread, other).ExecuteNonQuery();
                }
                Assert.ThrowsAny<Exception>(() => lost.CommitTransaction());
                Assert.ThrowsAny<Exception>(() => lost.RollbackTransaction());
            }
            // The killed session's uncommitted insert never reached the table.
            Assert.Null(db.GetDataRow("SELECT id FROM t_news"));
        }

        [Fact]
        public void BulkInsertWritesEveryRow()
        {
            DataTable data = new DataTable();
            data.Columns.Add("id|INT", typeof(int));
            data.Columns.Add("title", typeof(string));
            data.Rows.Add(1, "一");
            data.Rows.Add(2, "two");
            db.BulkInsert("t_news", data);
            // Reading the row back checks that the Chinese title survives the bulk insert.
            Assert.Equal("一", db.GetDataRow("SELECT title FROM t_news WHERE id=1")[0]);
            Assert.Equal(2, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
        }

        [Fact]
        public void StoredProcedureReturnsOutParameter()
        {
            InsertThreeRows();
            db.Command("DROP PROCEDURE IF EXISTS p_count");
            db.Command("CREATE PROCEDURE p_count(IN p_min INT, OUT total INT) BEGIN SELECT COUNT(*) INTO total FROM t_news WHERE id >= p_min; END");
            object[] result = db.Command("p_count", new[] { "p_min|INT" }, new object[] { 2 }, new[] { "total|INT" });
            // Ids 2 and 3 are at least 2, so total is 2; it comes back as a string in a
            // one-element array.
            Assert.Equal(new object[] { "2" }, result);
        }

        [Fact]
        public void GetSQLTypeMapsLanguageTypes()
        {
            Assert.Equal("VARCHAR", db.GetSQLType(typeof(string)));
            Assert.Equal("INT", db.GetSQLType(typeof(int)));
            Assert.Equal("BIGINT", db.GetSQLType(typeof(long)));
            Assert.Equal("DATETIME", db.GetSQLType(typeof(DateTime)));
            // decimal maps to TEXT rather than to a numeric type.
            Assert.Equal("TEXT", db.GetSQLType(typeof(decimal)));
        }

        [Fact]
        public void GetDatabaseInstanceGivesMySQL()
        {
            using (DBA dba = DBA.GetDatabaseInstance(DatabaseType.MYSQL, ConnectionString))
            {
                Assert.IsType<MySQL>(dba);
            }
        }

        [Fact]
        public void FilteDataTakesTopOrRandomRows()
        {
            InsertThreeRows();
            DataTable table = db.GetDataTable("SELECT id FROM t_news ORDER BY id");
            DataRow[] rows = table.Select();

            // Non-random filtering keeps the first two rows in their original order.
            DataTable top = db.FilteData(table.Clone(), rows, 2, false);
            Assert.Equal(new object[] { 1, 2 }, top.Rows.Cast<DataRow>().Select(r => r["id"]).ToArray());

            DataTable random = db.FilteData(table.Clone(), rows, 5, true);
            // Asking for five random rows out of three returns all three in some order, so the ids
            // are sorted before comparing.
            Assert.Equal(new[] { 1, 2, 3 }, random.Rows.Cast<DataRow>().Select(r => (int)r["id"]).OrderBy(i => i).ToArray());
        }

        [Fact]
        public void RandomNumbersAreDistinctAndInRange()
        {
            // The first call must yield each of 1 to 5 exactly once, in any order, hence the sort.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, db.RandomNumbers(5, 5, 1).OrderBy(i => i).ToArray());
            Assert.Null(db.RandomNumbers(6, 1, 5));
            Assert.Null(db.RandomNumbers(0, 1, 5));
        }

        [Fact]
        public void SaveCsvWritesTheRows()
        {
            InsertThreeRows();
            db.Command("UPDATE t_news SET title='c, \"d\"' WHERE id=3");
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(db.SaveCSV(db.GetDataTable("SELECT id, title FROM t_news ORDER BY id"), file));
                // No header line is written. A value holding a comma or quote is wrapped in
                // quotes, with inner quotes doubled.
                Assert.Equal(new[] { "1,a", "2,b", "3,\"c, \"\"d\"\"\"" }, File.ReadAllLines(file));
            }
            finally
            {
                File.Delete(file);
            }
            // A path in a folder that does not exist makes SaveCSV return false rather than throw.
            Assert.False(db.SaveCSV(new DataTable(), "/nonexistent-dir/out.csv"));
        }

        [Fact]
        public void DisposeClosesTheConnection()
        {
            db.Open();
            db.Dispose();
            // Disposing an open helper must leave its connection closed.
            Assert.Equal(ConnectionState.Closed, db.conn.State);
        }
    }
}
