/*
 * Exercises SQLiteDatabase on the bookmarks.s3db file in the application's base directory. One
 * test starts with no file, inserts two bookmarks and reads them back. The other puts a
 * non-database file there and expects construction to throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xunit;

namespace ThunderStorm.Tests
{
    public class SQLiteDatabaseTests
    {
        [Fact]
        public void StoresBookmarksAndReadsThemBackAsTheMenuDoes()
        {
            // File.Delete does not throw when the file is absent, and removing it leaves the two
            // inserts as the only rows.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bookmarks.s3db"));
            SQLiteDatabase db = new SQLiteDatabase();
            db.Insert("bookmarks", new Dictionary<String, String> { { "Name", "example" }, { "Url", "http://www.example.com" } });
            // The apostrophe checks that a value containing a quote is returned unchanged.
            db.Insert("bookmarks", new Dictionary<String, String> { { "Name", "O'Reilly" }, { "Url", "http://www.oreilly.com/" } });

            // The select string is the one create_Bookmarks and bookmarks_Click build.
            String sql = "select Name \"Name\", Url \"Url\"";
            sql += "from bookmarks;";
            DataTable data = db.GetDataTable(sql);

            Assert.Equal(2, data.Rows.Count);
            // Rows are expected in insertion order.
            Assert.Equal("example", data.Rows[0]["Name"]);
            Assert.Equal("http://www.example.com", data.Rows[0]["Url"]);
            Assert.Equal("O'Reilly", data.Rows[1]["Name"]);
            Assert.Equal("http://www.oreilly.com/", data.Rows[1]["Url"]);
        }

        [Fact]
        public void StoreErrorsReachTheCaller()
        {
            // create_Bookmarks shows such an error and closes the window.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bookmarks.s3db"), "not a database");
            // Any exception type passes the test.
            Assert.ThrowsAny<Exception>(() => new SQLiteDatabase());
        }
    }
}
