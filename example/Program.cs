/*
 * Runs a console demo. It prints what the string and URL helpers make of a sample HTML fragment, a
 * URL and a Chinese word. It then creates a SQLite file in the temp folder, inserts two rows into
 * a news table through the helper, prints them in id order and deletes the file.
 */
using System;
using System.Data;
using System.IO;
using Bralezo.DBHelper.SimpleDBH;
using Bralezo.UpdateHelper.WinForm.String;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            string html = "<p>See <a href=\"http://example.com:8080/news\">[news]</a> and [更新]</p>";
            Console.WriteLine("GetStrings:   " + string.Join(", ", Parse.GetStrings(html, "[", "]")));
            Console.WriteLine("ClearHTML:    " + Parse.ClearHTML(html));
            Console.WriteLine("ClearHref:    " + Parse.ClearHref(html));
            Console.WriteLine("UrlEncode:    " + Url.UrlEncode("更新 a/b", "UTF-8"));
            Console.WriteLine("GetHostName:  " + Url.GetHostName("http://example.com:8080/news"));
            Console.WriteLine("Unicode:      " + ChineseInUnicode.StringToUnicode("更新"));

            string file = Path.Combine(Path.GetTempPath(), "bralezo-example.db");
            // File.Delete does not throw when the file is absent, so a file left from an earlier
            // run is cleared without a check.
            File.Delete(file);
            using (SQLite db = new SQLite(file, string.Empty))
            {
                db.Command("CREATE TABLE news (id INTEGER, title TEXT)");
                db.Insert("news", new[] { "id|INT", "title" }, new object[] { 1, "第一条" });
                db.Insert("news", new[] { "id|INT", "title" }, new object[] { 2, "second" });
                foreach (DataRow row in db.GetDataTable("SELECT id, title FROM news ORDER BY id").Rows)
                {
                    Console.WriteLine("SQLite row:   " + row["id"] + " " + row["title"]);
                }
            }
            File.Delete(file);
        }
    }
}
