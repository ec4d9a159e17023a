/*
 * Creates a temporary SQLite database file, runs the given schema script once, and offers helpers
 * that each open their own short-lived connection to run a statement or read one value. Dispose
 * deletes the file.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace OverStore.Tests
{
    /// <summary>
    /// A SQLite database in a temporary file, so that the storage's connections and the test's own
    /// connection see the same data.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// A new GUID in N format makes each instance's file name unique, so tests never share
        /// data.
        /// </summary>
        private readonly string _Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "overstore-" + Guid.NewGuid().ToString("N") + ".db");

        public TestDatabase(string schemaSql)
        {
            Execute(schemaSql);
        }

        public string ConnectionString
        {
            // Pooling is off so that closing a connection releases the file, which Dispose then
            // deletes.
            get { return "Data Source=" + _Path + ";Pooling=False"; }
        }

        public void Execute(string sql)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        public object Scalar(string sql)
        {
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    // Returns the first column of the first row; SQLite COUNT comes back as a
                    // long, hence the 1L comparisons in the tests.
                    return command.ExecuteScalar();
                }
            }
        }

        public void Dispose()
        {
            File.Delete(_Path);
        }
    }
}
