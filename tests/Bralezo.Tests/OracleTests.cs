/*
 * Exercises the SimpleOracle wrapper against a live database whose connection string comes from
 * the BRALEZO_ORACLE environment variable. xUnit builds a fresh class instance per test, so the
 * constructor drops and recreates t_news each time and Dispose releases the wrapper afterwards;
 * every test starts from an empty table and shares no rows with the others. Each test drives the
 * wrapper's insert, update, command, query, paging, transaction, bulk and procedure calls, then
 * reads the table back through the same wrapper. Several tests also compare LastNonSql with the
 * exact statement text the wrapper built.
 */
using System;
using System.Data;
using System.Linq;
using Bralezo.DBHelper.SimpleDBH;
using Xunit;
using SimpleOracle = Bralezo.DBHelper.SimpleDBH.Oracle;

namespace Bralezo.Tests
{
    public class OracleTests : IDisposable
    {
        private static readonly string ConnectionString = Environment.GetEnvironmentVariable("BRALEZO_ORACLE");
        private readonly SimpleOracle db;

        public OracleTests()
        {
            db = new SimpleOracle(ConnectionString);
            // Dropping first lets a table left by an earlier run be replaced, so each test sees an
            // empty t_news with exactly the columns created below.
            db.Command("DROP TABLE IF EXISTS t_news");
            db.Command("CREATE TABLE t_news (id INT, title VARCHAR(50), created DATE)");
        }

        public void Dispose()
        {
            db.Dispose();
        }

        private void InsertThreeRows()
        {
            db.Command("INSERT INTO t_news (id, title) VALUES (1,'a'),(2,'b'),(3,'c')");
        }

        [Fact]
        public void BadPasswordThrows()
        {
            // Prefixes the existing password with extra characters rather than replacing it, so
            // the rest of the connection string stays valid and only authentication fails;
            // Assert.Throws matches the exact type, so the constructor is expected to raise a
            // plain Exception.
            string bad = ConnectionString.Replace("Password=", "Password=wrong");
            Exception ex = Assert.Throws<Exception>(() => new SimpleOracle(bad));
            Assert.StartsWith("Can not connection for the ORACLE", ex.Message);
        }

        [Fact]
        public void InsertWithAndWithoutParameters()
        {
            // A "|TYPE" suffix is not part of the column name: the generated statement below lists
            // only id, title and created. In the default parameterized mode each value becomes an
            // @name parameter.
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title", "created|DATETIME" }, new object[] { 1, "新闻", new DateTime(2024, 1, 2) }));
            Assert.Equal("INSERT INTO t_news (id,title,created) values (@id,@title,@created)", db.LastNonSql);
            // Passing false inlines the values instead: the quote in it's is doubled to 'it''s',
            // and a DATE column wraps the text in to_date with a fixed format string.
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title", "created|DATE" }, new object[] { 2, "it's", "2024-03-04 05:06:07" }, false));
            Assert.Equal("INSERT INTO t_news (id,title,created) values (2,'it''s',to_date('2024-03-04 05:06:07','yyyy-mm-dd hh24:mi:ss'))", db.LastNonSql);

            DataTable table = db.GetDataTable("SELECT title, created FROM t_news ORDER BY id");
            Assert.Equal("新闻", table.Rows[0]["title"]);
            Assert.Equal(new DateTime(2024, 1, 2), table.Rows[0]["created"]);
            Assert.Equal(new DateTime(2024, 3, 4), table.Rows[1]["created"]);
            // The comma and closing parenthesis inside the value check that an inlined literal
            // does not break the generated column and value lists.
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 3, "a,)" }, false));
            Assert.Equal("a,)", db.GetDataRow("SELECT title FROM t_news WHERE id=3")[0]);
        }

        [Fact]
        public void UpdateWithAndWithoutParameters()
        {
            InsertThreeRows();
            // Update returns the affected row count: id=1 matches one row, and id>1 matches rows 2
            // and 3.
            Assert.Equal(1, db.Update("t_news", new[] { "title" }, new object[] { "更新" }, "id=1"));
            Assert.Equal(2, db.Update("t_news", new[] { "title" }, new object[] { "x" }, "id>1", false));
            Assert.Equal(new object[] { "更新", "x", "x" }, db.GetDataTable("SELECT title FROM t_news ORDER BY id").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            // An empty condition updates every row, so all three change; the comma and the word
            // where inside the value must stay part of the literal.
            Assert.Equal(3, db.Update("t_news", new[] { "title" }, new object[] { "b, where c" }, "", false));
            Assert.Equal(3, db.GetRecordCount("SELECT COUNT(*) FROM t_news WHERE title='b, where c'"));
        }

        [Fact]
        public void CommandReturnsAffectedRows()
        {
            InsertThreeRows();
            Assert.Equal(2, db.Command("UPDATE t_news SET title='x' WHERE id<3"));
            // The declared name id matches @id in the SQL text, and the |INT suffix is stripped as
            // it is in Insert.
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
            // With rows a, b, c in id order, the arguments 1,1 give only b, and on the two rows
            // above 1 (b, c) the arguments 1,5 give c first, so the first number skips that many
            // rows and the second caps the page.
            Assert.Equal("b", db.GetDataTable(all, 1, 1).Rows[0]["title"]);
            Assert.Equal("c", db.GetDataTable(above, new[] { "id" }, new object[] { 1 }, 1, 5).Rows[0]["title"]);
            Assert.Equal("a", db.GetDataRow(all)["title"]);
            Assert.Equal("b", db.GetDataRow(above, new[] { "id" }, new object[] { 1 })["title"]);
            // An empty result is expected to yield null rather than throw.
            Assert.Null(db.GetDataRow("SELECT id FROM t_news WHERE id>9"));
            Assert.Equal(3, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
            Assert.Equal(1, db.GetRecordCount("SELECT COUNT(*) FROM t_news WHERE id>@id", new[] { "id" }, new object[] { 2 }));
        }

        [Fact]
        public void TransactionCommitsOrRollsBackBothInserts()
        {
            db.BeginTransaction();
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "gone" });
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 2, "gone" }, false);
            db.RollbackTransaction();
            // The count runs after Close, so GetRecordCount is expected to work on a closed
            // wrapper; zero rows shows that both the parameterized and the inlined insert belonged
            // to the rolled-back transaction.
            db.Close();
            Assert.Equal(0, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));

            // The wrapper is reopened before the second transaction because the first half closed
            // it.
            db.Open();
            db.BeginTransaction();
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "kept" });
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 2, "kept" }, false);
            db.CommitTransaction();
            db.Close();
            Assert.Equal(2, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
        }

        [Fact]
        public void BulkInsertWritesEveryRow()
        {
            DataTable data = new DataTable();
            // BulkInsert is given target columns through the DataTable column names, in the same
            // name|TYPE form as Insert.
            data.Columns.Add("id|INT", typeof(int));
            data.Columns.Add("title", typeof(string));
            data.Columns.Add("created|DATETIME", typeof(DateTime));
            data.Rows.Add(1, "一", new DateTime(2024, 1, 2));
            data.Rows.Add(2, "two", new DateTime(2024, 1, 3));
            db.BulkInsert("t_news", data);
            Assert.Equal("一", db.GetDataRow("SELECT title FROM t_news WHERE id=1")[0]);
            Assert.Equal(2, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
        }

        [Fact]
        public void StoredProcedureReturnsOutParameter()
        {
            InsertThreeRows();
            // The function is created through Command and then called by name; the fourth argument
            // lists output parameters, and the returned array is expected to hold the string "2",
            // the count of rows with id >= 2.
            db.Command("CREATE OR REPLACE FUNCTION p_count(p_min integer, OUT total integer) AS 'SELECT count(*)::int FROM t_news WHERE id >= p_min' LANGUAGE sql");
            object[] result = db.Command("p_count", new[] { "p_min|INT" }, new object[] { 2 }, new[] { "total|INT" });
            Assert.Equal(new object[] { "2" }, result);
        }

        [Fact]
        public void GetDatabaseInstanceGivesOracle()
        {
            // The factory is expected to return the concrete SimpleOracle for DatabaseType.ORACLE,
            // and using disposes it; a three-row insert returns 3 through the base DBA type.
            using (DBA dba = DBA.GetDatabaseInstance(DatabaseType.ORACLE, ConnectionString))
            {
                Assert.IsType<SimpleOracle>(dba);
                Assert.Equal(3, dba.Command("INSERT INTO t_news (id) VALUES (1),(2),(3)"));
            }
        }
    }
}
