/*
 * Runs the SQLite wrapper against a throwaway database file whose name holds a fresh GUID in the
 * temp folder, so each xUnit test instance gets its own file and table. The constructor creates
 * t_news, and the tests call the insert, update, command, query, paging, transaction and bulk
 * methods and read the results back through the wrapper. Dispose closes the wrapper, clears the
 * connection pools and deletes the file. Two tests open a second raw SQLiteConnection on a file to
 * check encryption and locking from outside the wrapper.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Bralezo.DBHelper.SimpleDBH;
using Xunit;

namespace Bralezo.Tests
{
    public class SQLiteTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps the files of different test instances apart even when they run at the
        /// same time.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "bralezo-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly SQLite db;

        public SQLiteTests()
        {
            // This constructor takes a full connection string, unlike the two-argument
            // path-and-password form used further down.
            db = new SQLite("Data Source=" + file);
            db.Command("CREATE TABLE t_news (id INTEGER, title TEXT)");
        }

        public void Dispose()
        {
            db.Dispose();
            // Pooled connections can keep the file open after Dispose, which would make
            // File.Delete fail; clearing the pools releases those handles first.
            SQLiteConnection.ClearAllPools();
            File.Delete(file);
        }

        private void InsertThreeRows()
        {
            db.Command("INSERT INTO t_news VALUES (1,'a'),(2,'b'),(3,'c')");
        }

        [Fact]
        public void PasswordConstructorEncryptsTheFile()
        {
            string secret = Path.Combine(Path.GetTempPath(), "bralezo-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                // The two-argument constructor takes a bare file path plus a password, and the
                // test expects it to encrypt the file with that password.
                using (SQLite encrypted = new SQLite(secret, "pw"))
                {
                    encrypted.Command("CREATE TABLE t (v TEXT)");
                    encrypted.Insert("t", new[] { "v" }, new object[] { "hidden" });
                    Assert.Equal("hidden", encrypted.GetDataRow("SELECT v FROM t")[0]);
                }
                // Pooling=false stops this connection from reusing a pooled handle, so it really
                // opens the file without a password; Open is expected to succeed, but reading the
                // table must fail.
                using (SQLiteConnection plain = new SQLiteConnection("Data Source=" + secret + ";Pooling=false"))
                {
                    plain.Open();
                    SQLiteCommand read = new SQLiteCommand("SELECT v FROM t", plain);
                    Assert.ThrowsAny<Exception>(() => read.ExecuteScalar());
                }
            }
            finally
            {
                // Cleanup sits in finally so the extra file is removed even when an assertion
                // fails; the pools are cleared first for the same reason as in Dispose.
                SQLiteConnection.ClearAllPools();
                File.Delete(secret);
            }
        }

        [Fact]
        public void PathThatCannotBeOpenedThrows()
        {
            // The directory does not exist, so opening fails; Assert.Throws matches the exact
            // type, so the wrapper is expected to throw a plain Exception.
            Exception ex = Assert.Throws<Exception>(() => new SQLite("/nonexistent-dir/x.db", string.Empty));
            Assert.StartsWith("Can not connection for the database", ex.Message);
        }

        [Fact]
        public void InsertAndUpdateWithAndWithoutParameters()
        {
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "新闻" }));
            // Passing false inlines the values, so the quote in it's has to be escaped for the
            // insert to succeed.
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 2, "it's" }, false));
            // A |TEXT suffix on an update column is accepted in the same way as |INT on an insert.
            Assert.Equal(1, db.Update("t_news", new[] { "title|TEXT" }, new object[] { "更新" }, "id=2"));
            Assert.Equal(1, db.Update("t_news", new[] { "title" }, new object[] { "two" }, "id=1", false));

            DataTable table = db.GetDataTable("SELECT id, title FROM t_news ORDER BY id");
            Assert.Equal(new object[] { "two", "更新" }, table.Rows.Cast<DataRow>().Select(r => r["title"]).ToArray());
            // A null value inlined with false must become SQL NULL, which the IS NULL query below
            // finds again; the comma and parenthesis in the text must not split the value list.
            Assert.Equal(1, db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { null, "a,)" }, false));
            Assert.Equal("a,)", db.GetDataRow("SELECT title FROM t_news WHERE id IS NULL")[0]);
            // An empty condition updates all three rows, and the comma and the word where inside
            // the value stay part of the literal.
            Assert.Equal(3, db.Update("t_news", new[] { "title" }, new object[] { "b, where c" }, "", false));
            Assert.Equal(3, db.GetRecordCount("SELECT COUNT(*) FROM t_news WHERE title='b, where c'"));
        }

        [Fact]
        public void CommandReturnsAffectedRows()
        {
            InsertThreeRows();
            Assert.Equal(2, db.Command("UPDATE t_news SET title='x' WHERE id<3"));
            Assert.Equal(1, db.Command("DELETE FROM t_news WHERE id=@id", new[] { "id|INT" }, new object[] { 3 }));
            // The overload with an output list returns an object array; after id=3 is deleted two
            // rows remain, and the test expects the single output slot to read "2", the number of
            // rows this DELETE removes.
            Assert.Equal(new object[] { "2" }, db.Command("DELETE FROM t_news", new string[0], new object[0], new[] { "total|INT" }));
        }

        [Fact]
        public void QueriesWithAndWithoutParametersAndPaging()
        {
            InsertThreeRows();
            const string all = "SELECT id, title FROM t_news ORDER BY id";
            const string above = "SELECT id, title FROM t_news WHERE id>@id ORDER BY id";
            Assert.Equal(3, db.Search(all).Tables[0].Rows.Count);
            Assert.Equal(2, db.Search(above, new[] { "id" }, new object[] { 1 }).Tables[0].Rows.Count);
            // On rows a, b, c the arguments 1,1 return just b: one row skipped and one row
            // returned, as the count check on the next line confirms.
            Assert.Equal("b", db.GetDataTable(all, 1, 1).Rows[0]["title"]);
            Assert.Equal(1, db.GetDataTable(all, 1, 1).Rows.Count);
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
            // Close comes before the count, which is expected to succeed on a closed wrapper; zero
            // rows shows the insert was rolled back.
            db.Close();
            Assert.Equal(0, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));

            db.Open();
            db.BeginTransaction();
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "kept" });
            db.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 2, "kept" }, false);
            db.CommitTransaction();
            db.Close();
            Assert.Equal(2, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
        }

        [Fact]
        public void CommitOnALockedFileThrowsAndCanBeRetried()
        {
            // Default Timeout=1 makes the writer give up on a busy file after about a second
            // instead of waiting.
            using (SQLite writer = new SQLite("Data Source=" + file + ";Default Timeout=1"))
            using (SQLiteConnection reader = new SQLiteConnection("Data Source=" + file))
            {
                reader.Open();
                // BEGIN followed by a read leaves an open read transaction holding a shared lock,
                // so the writer's commit cannot get the lock it needs.
                new SQLiteCommand("BEGIN; SELECT COUNT(*) FROM t_news;", reader).ExecuteNonQuery();
                writer.BeginTransaction();
                writer.Insert("t_news", new[] { "id|INT", "title" }, new object[] { 1, "late" });
                // The failed commit must leave the transaction usable: once the reader commits and
                // drops its lock, calling CommitTransaction again succeeds.
                Assert.ThrowsAny<Exception>(() => writer.CommitTransaction());
                new SQLiteCommand("COMMIT", reader).ExecuteNonQuery();
                writer.CommitTransaction();
            }
            // The fixture's own connection sees the row, which shows the retried commit really
            // reached the file.
            Assert.Equal(1, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
        }

        [Fact]
        public void BulkInsertWritesEveryRow()
        {
            DataTable data = new DataTable();
            // The column names use the name|TYPE form and map to the table's id and title columns.
            data.Columns.Add("id|INT", typeof(int));
            data.Columns.Add("title", typeof(string));
            data.Rows.Add(1, "一");
            data.Rows.Add(2, "two");
            db.BulkInsert("t_news", data);
            Assert.Equal("一", db.GetDataRow("SELECT title FROM t_news WHERE id=1")[0]);
            Assert.Equal(2, db.GetRecordCount("SELECT COUNT(*) FROM t_news"));
        }
    }
}
