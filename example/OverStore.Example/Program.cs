using System;
using System.Data;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Configuration.ObjectRepository;
using OverStore.Configuration.ObjectRepository.ChangesTracker;
using OverStore.Configuration.ObjectRepository.CommandSet;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Configuration.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.Storage;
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
        private static AdoNetCommandConfiguration Command(string sql, AdoCommandResultType resultType, params AdoNetParameter[] parameters)
        {
            return new AdoNetCommandConfiguration { Sql = sql, ResultType = resultType, Parameters = parameters };
        }

        public static void Main()
        {
            var file = Path.Combine(Path.GetTempPath(), "overstore-example.db");
            File.Delete(file);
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

            var id = new AdoNetParameter("Id", false, DbType.Int32);
            var title = new AdoNetParameter("Title", false, DbType.String);
            var books = new PersistenceObjectRepositoryConfiguration<Book, int>
            {
                Depot = new DelegateDepotConfiguration<Book, int>
                {
                    StoreIdentifierCopy = (book, value) => book.Id = value,
                    IdentifierGenerator = new SequentialGeneratorConfiguration<Book> { StartingValue = 0, Increment = 1 }
                },
                Mapper = new DelegateMapperConfiguration<Book>
                {
                    GetObjectDataFunction = (book, name, registry) =>
                        name == "Id" ? registry.GetIdentifier<Book, int>(book) : name == "Title" ? book.Title : Missing.Value,
                    ApplyObjectDataFunction = (data, book, registry) =>
                    {
                        if (data.ContainsName("Title"))
                            book.Title = data.GetString("Title");
                    }
                },
                Commands = new TableCommandSetConfiguration
                {
                    CustomSelect = Command("SELECT Title FROM Book WHERE Id = @Id", AdoCommandResultType.DataReaderResultSet, id),
                    CustomInsert = Command("INSERT INTO Book (Id, Title) VALUES (@Id, @Title)", AdoCommandResultType.OutputParameters, id, title),
                    CustomUpdate = Command("UPDATE Book SET Title = @Title WHERE Id = @Id", AdoCommandResultType.OutputParameters, id, title),
                    CustomDelete = Command("DELETE FROM Book WHERE Id = @Id", AdoCommandResultType.OutputParameters, id)
                },
                ChangesTracker = new DelegateChangesTrackerConfiguration<Book, int, string> { GetStateFunc = book => book.Title }
            };

            var configuration = OverStoreFluent.Configure()
                .WithLogger(null)
                .WithDataStorage(new AdoNetStorageConfiguration<SqliteConnection> { ConnectionString = connectionString })
                .AddRepository(books)
                .End();

            using (var session = configuration.CreateSession())
            {
                var book = new Book { Title = "Dune" };
                session.Add(book);
                session.Save(book);
                Console.WriteLine("Saved book {0}.", book.Id);
            }

            using (var session = configuration.CreateSession())
            {
                var book = session.GetByIdentifier<Book, int>(1);
                Console.WriteLine("Loaded book {0}: {1}", book.Id, book.Title);
                book.Title = "Dune Messiah";
                session.Save(book);
            }

            using (var session = configuration.CreateSession())
            {
                var book = session.GetByIdentifier<Book, int>(1);
                Console.WriteLine("Changed book {0}: {1}", book.Id, book.Title);
                session.MarkAsDeleted(book);
                session.Save(book);
                Console.WriteLine("Deleted; book 1 found: {0}", session.GetByIdentifierOrDefault<Book, int>(1) != null);
            }
            File.Delete(file);
        }
    }
}
