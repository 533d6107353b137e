using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace ThunderStorm
{
    /// <summary>
    /// The bookmark store: one SQLite file, bookmarks.s3db, in the program's own folder. Each
    /// call opens and closes its own connection, and errors go to the caller.
    /// </summary>
    public class SQLiteDatabase
    {
        private String dbConnection;

        /// <summary>
        /// Creates the bookmarks table when it is not there yet, so a first start has no bookmarks
        /// rather than an error.
        /// </summary>
        public SQLiteDatabase()
        {
            String file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bookmarks.s3db");
            this.dbConnection = "Data Source=" + file;
            using (SQLiteConnection cnn = new SQLiteConnection(this.dbConnection))
            {
                cnn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand("create table if not exists bookmarks (Name text, Url text);", cnn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public DataTable GetDataTable(String sql)
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection cnn = new SQLiteConnection(this.dbConnection))
            {
                cnn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, cnn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    dt.Load(reader);
                }
            }

            return dt;
        }

        /// <summary>
        /// Inserts one row: the keys name the columns, and the values are passed as parameters.
        /// </summary>
        public void Insert(String tableName, Dictionary<String, String> data)
        {
            String columns = String.Join(", ", data.Keys);
            String values = String.Join(", ", data.Keys.Select(k => "@" + k));
            using (SQLiteConnection cnn = new SQLiteConnection(this.dbConnection))
            {
                cnn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand("insert into " + tableName + " (" + columns + ") values (" + values + ");", cnn))
                {
                    foreach (KeyValuePair<String, String> val in data)
                    {
                        cmd.Parameters.AddWithValue("@" + val.Key, val.Value);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
