/*
 * Runs one book through its whole life against a throwaway SQLite file. It creates the Book table
 * by hand, then configures a repository whose identifiers come from an incremental depot and whose
 * reads and writes use hand-written SQL. It then saves, reloads, renames and deletes the book,
 * each step in its own session. The later sessions load identifier 1, so they rely on the first
 * saved book receiving that identifier.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Runtime.Storage;

namespace OverStore.Example
{
    public class Book
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }

    public static class Program
    {
        public static void Main()
        {
            var file = Path.Combine(Path.GetTempPath(), "overstore-example.db");
            // File.Delete does not throw when the file is absent, so a first run and a rerun both
            // start from an empty database.
            File.Delete(file);
            // With pooling off, disposing a connection does not leave it held open in a pool, so
            // the file can be deleted at the end.
            var connectionString = "Data Source=" + file + ";Pooling=False";
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                using (var create = connection.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE Book (Id INTEGER PRIMARY KEY, Title TEXT NOT NULL)";
                    create.ExecuteNonQuery();
                }
            }

            // The table must already exist here, because the configured commands only select,
            // insert, update and delete rows. The mapping answers Missing.Value for any name other
            // than Id and Title, and reads Id through the registry instead of the property.
            var configuration = OverStoreFluent.Configure()
                .NoLogging()
                .ConnectToDatabase<SqliteConnection>(connectionString, ProcessOpenedReadersMode.ForciblyCloseReaders)
                .CustomClassRepository<Book, int>()
                .NoCallback()
                .EagerLoading()
                .DelegateDepot()
                    .CreateInstance(() => new Book())
                    .StoreIdentifier(book => book.Id, (book, value) => book.Id = value)
                    .Incremental(0, 1)
                    .EndDepot()
                .MapUsingDelegate()
                    .GetObjectDataUsing((book, name, registry) =>
                        name == "Id" ? registry.GetIdentifier<Book, int>(book) : name == "Title" ? book.Title : Missing.Value)
                    .ApplyDataUsing((data, book, registry) => book.Title = data.GetString("Title"))
                .CommandSet()
                    .SelectCommand().UseSqlCommand("SELECT Title FROM Book WHERE Id = @Id").Parameter("Id", DbType.Int32, false).EndCommand()
                    .InsertCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("INSERT INTO Book (Id, Title) VALUES (@Id, @Title)").Parameter("Id", DbType.Int32, false).Parameter("Title", DbType.String, false).EndCommand()
                    .UpdateCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("UPDATE Book SET Title = @Title WHERE Id = @Id").Parameter("Id", DbType.Int32, false).Parameter("Title", DbType.String, false).EndCommand()
                    .DeleteCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("DELETE FROM Book WHERE Id = @Id").Parameter("Id", DbType.Int32, false).EndCommand()
                .TrackChangesUsingDump(book => book.Title)
                .EndObjectRepository()
                .End();

            using (var session = configuration.CreateSession())
            {
                var book = new Book { Title = "Dune" };
                session.Add(book);
                // Add registers the new book and Save writes it; Id is printed only after Save,
                // when the assigned identifier is expected to be set.
                session.Save(book);
                Console.WriteLine("Saved book {0}.", book.Id);
            }

            using (var session = configuration.CreateSession())
            {
                // A new session has to read the row back through the select command.
                var book = session.GetByIdentifier<Book, int>(1);
                Console.WriteLine("Loaded book {0}: {1}", book.Id, book.Title);
                book.Title = "Dune Messiah";
                // Changes are tracked on the title alone, so the title is the value compared to
                // decide whether this save sends an update.
                session.Save(book);
            }

            using (var session = configuration.CreateSession())
            {
                // Reloading in a fresh session shows the title the update wrote.
                var book = session.GetByIdentifier<Book, int>(1);
                Console.WriteLine("Changed book {0}: {1}", book.Id, book.Title);
                // The delete is sent by the Save that follows MarkAsDeleted.
                session.MarkAsDeleted(book);
                session.Save(book);
                // Once row 1 is gone this lookup is expected to give null, so the line reports
                // False.
                Console.WriteLine("Deleted; book 1 found: {0}", session.GetByIdentifierOrDefault<Book, int>(1) != null);
            }
            // Removes the database file after all sessions are disposed.
            File.Delete(file);
        }
    }
}
