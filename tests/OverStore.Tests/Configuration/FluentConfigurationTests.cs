/*
 * Tests drive the fluent configuration builder end to end against a throwaway SQLite database.
 * Each test chains builder steps into a configuration, opens sessions from it, and checks the
 * objects and the table rows. Connect supplies the shared logger and storage steps, and
 * PersonWizard continues from it through every repository step with hand-written SQL. xUnit builds
 * a new class instance for each test, so each test gets its own TestDatabase, seeded by the script
 * in the field initializer and released in Dispose. The last test checks that builder steps reject
 * null, empty or unknown arguments.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using OverStore.Configuration;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Configuration.Builder.Fluent.Components;
using OverStore.Configuration.Components;
using OverStore.Runtime;
using OverStore.Runtime.Storage;
using OverStore.Sql;
using OverStore.Sql.TableSchema;
using OverStore.Stubs;
using OverStore.Tests.ObjectRepository;
using Xunit;

namespace OverStore.Tests.Configuration
{
    /// <summary>
    /// Entity with a 64-bit key, used where identifiers must go past the Int32 range and where the
    /// reflection mapper reads properties by name.
    /// </summary>
    public class Label
    {
        public long Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Entity keyed by Guid; its table stores the key in a BLOB column, and its depot generates the
    /// Guid.
    /// </summary>
    public class Note
    {
        public Guid Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Base type requested through the redirect; the redirect test configures no repository for it,
    /// so only the redirect lets a session serve it.
    /// </summary>
    public class Animal
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Derived type whose repository and Dog table stand behind the redirect.
    /// </summary>
    public class Dog : Animal
    {
    }

    /// <summary>
    /// The Console collection keeps xUnit from running these tests in parallel with others in that
    /// collection, which matters because one test swaps the process-wide Console.Out.
    /// </summary>
    [Collection("Console")]
    public class FluentConfigurationTests : IDisposable
    {
        /// <summary>
        /// The tests rely on this seed data: Persons 1 and 2 (Ann, Bob), Label 5 and Dog 1 (Rex);
        /// Tag and Note start empty.
        /// </summary>
        private readonly TestDatabase _Database = new TestDatabase(@"
            CREATE TABLE Person (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);
            CREATE TABLE Tag (Code TEXT PRIMARY KEY, Title TEXT);
            CREATE TABLE Label (Id INTEGER PRIMARY KEY, Text TEXT);
            CREATE TABLE Note (Id BLOB PRIMARY KEY, Text TEXT);
            CREATE TABLE Dog (Id INTEGER PRIMARY KEY, Name TEXT);
            INSERT INTO Person VALUES (1, 'Ann'), (2, 'Bob');
            INSERT INTO Label VALUES (5, 'five');
            INSERT INTO Dog VALUES (1, 'Rex');");

        public void Dispose()
        {
            _Database.Dispose();
        }

        /// <summary>
        /// Shared first steps: no logger, and storage over the test database's connection string
        /// with SqlServerFormatting; repository steps continue from the returned RepositoryStep.
        /// </summary>
        private OverStoreConfigurationBuilder.RepositoryStep Connect(OverStoreConfigurationBuilder.LoggerStep step)
        {
            return step.NoLogging()
                .ConnectToDatabase<SqlServerIdentitySqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders, new SqlServerFormatting());
        }

        /// <summary>
        /// Every step of the wizard, with the command set written by hand.
        /// </summary>
        private OverStoreConfiguration PersonWizard(OverStoreConfigurationBuilder.RepositoryStep step)
        {
            // Incremental(100, 1) gives the first added Person the Id 101. The mapper answers only
            // Id and Name and returns Missing.Value for any other name. Change tracking compares
            // the Name dump, and attaching matches by Id. Both readers read the Id column as a
            // 64-bit integer and narrow it to the int key. The NameFilter reader fills @Prefix
            // from NameFilter.Prefix, and LIKE @Prefix || '%' keeps names that start with it.
            return step
                .CustomClassRepository<Person, int>()
                .NoCallback()
                .EagerLoading()
                .DelegateDepot()
                    .CreateInstance(() => new Person())
                    .StoreIdentifier(p => p.Id, (p, id) => p.Id = id)
                    .Incremental(100, 1)
                    .EndDepot()
                .MapUsingDelegate()
                    .GetObjectDataUsing((p, name, registry) =>
                        name == "Id" ? registry.GetIdentifier<Person, int>(p) : name == "Name" ? p.Name : Missing.Value)
                    .ApplyDataUsing((data, p, registry) => p.Name = data.GetString("Name"))
                .CommandSet()
                    .SelectCommand().UseSqlCommand("SELECT Name FROM Person WHERE Id = @Id").Parameter("Id", DbType.Int32, false).EndCommand()
                    .InsertCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("INSERT INTO Person (Id, Name) VALUES (@Id, @Name)").Parameter("Id", DbType.Int32, false).Parameter("Name", DbType.String, false).EndCommand()
                    .UpdateCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("UPDATE Person SET Name = @Name WHERE Id = @Id").Parameter("Id", DbType.Int32, false).Parameter("Name", DbType.String, false).EndCommand()
                    .DeleteCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("DELETE FROM Person WHERE Id = @Id").Parameter("Id", DbType.Int32, false).EndCommand()
                .TrackChangesUsingDump(p => p.Name)
                .NoErrorTransforming()
                .ByIdentifierAttaching(p => p.Id)
                .ParameterlessReader(true)
                    .ReadCommand().UseSqlCommand("SELECT Id, Name FROM Person ORDER BY Id").EndCommand()
                    .DelegateIdentifierProvider(r => (int)r.GetInt64("Id"))
                    .EndReader()
                .ParameterizedReader<NameFilter>(false)
                    .ReadCommand().UseSqlCommand("SELECT Id FROM Person WHERE Name LIKE @Prefix || '%'").Parameter("Prefix", DbType.String, false).EndCommand()
                    .MapParametersUsingReflection()
                    .DelegateIdentifierProvider(r => (int)r.GetInt64("Id"))
                    .EndReader()
                .EndObjectRepository()
                .End();
        }

        [Fact]
        public void WizardConfiguresARepositoryThatSavesLoadsChangesAndDeletes()
        {
            // Two sessions: the first inserts a new Person, and the second loads it by identifier
            // and exercises update, both readers, attach and delete.
            var configuration = PersonWizard(Connect(OverStoreFluent.Configure()));
            using (var session = configuration.CreateSession())
            {
                var cid = new Person { Name = "Cid" };
                session.Add(cid);
                session.Save(cid);
                // The depot assigned 100 + 1.
                Assert.Equal(101, cid.Id);
            }
            using (var session = configuration.CreateSession())
            {
                var cid = session.GetByIdentifier<Person, int>(101);
                Assert.Equal("Cid", cid.Name);
                cid.Name = "Cyd";
                session.Save(cid);
                // The parameterless reader orders by Id, so the names come out as rows 1, 2 and
                // 101.
                Assert.Equal(new[] { "Ann", "Bob", "Cyd" }, session.CreateReader<Person>().Select(p => p.Name));
                // The filtered reader returns the instance already tracked for Id 101, not a new
                // copy.
                Assert.Same(cid, session.CreateReader<Person, NameFilter>(new NameFilter { Prefix = "Cy" }).Single());

                // Attaching a detached copy with Id 2 yields the session's instance for that
                // identifier with the Name Bobby, which SaveAll then writes.
                var copy = session.Attach(new Person { Id = 2, Name = "Bobby" });
                Assert.Same(session.GetByIdentifier<Person, int>(2), copy);
                session.SaveAll();

                // Marking as deleted and then saving runs the DELETE command for 101.
                session.MarkAsDeleted(cid);
                session.Save(cid);
            }
            // Checked directly in the database after the session is disposed.
            Assert.Equal("Bobby", _Database.Scalar("SELECT Name FROM Person WHERE Id = 2"));
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Person WHERE Id = 101"));
        }

        [Fact]
        public void ConsoleLoggerIsChosenByLogToConsole()
        {
            // Console.Out is process-wide, so the original writer is kept and put back in finally
            // even when an assertion fails.
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // With NoLogging, creating and disposing a session writes nothing to the console.
                using (OverStoreFluent.Configure().NoLogging().ConnectToDatabase<SqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders).End().CreateSession())
                {
                }
                Assert.Equal(string.Empty, output.ToString());
                // The same setup with LogToConsole writes log lines, among them the storage
                // disposal message checked below.
                using (OverStoreFluent.Configure().LogToConsole().ConnectToDatabase<SqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders).End().CreateSession())
                {
                }
                Assert.Contains("Disposing ADO.NET Storage.", output.ToString());
            }
            finally
            {
                Console.SetOut(original);
            }
        }

        [Fact]
        public void DepotsKeyInstancesByPropertyOrByGeneratedGuid()
        {
            // Tag is keyed by its own Code property through an internal-key depot, and Note by a
            // Guid its depot generates. Both mappers answer the key name and its orig__ form with
            // the current identifier. The Tag attacher takes the identifier from Code and treats a
            // code starting with "new" as a new instance. Note has no attaching.
            var configuration = Connect(OverStoreFluent.Configure())
                .CustomClassRepository<Tag, string>()
                .WithDepot(Component.Depot.WithInternalKey<Tag, string>("Code"))
                .MapUsingDelegate()
                    .GetObjectDataUsing((t, name, registry) =>
                        name == "Code" || name == "orig__Code" ? registry.GetIdentifier<Tag, string>(t) : name == "Title" ? t.Title : Missing.Value)
                    .ApplyDataUsing((data, t, registry) => t.Title = data.GetString("Title"))
                .CommandsFromTable(false, Component.CreateTable("Tag").Key<string>("Code").NullableColumn<string>("Title"))
                .ConfigureAttacher()
                    .ExtractIdentifier((t, provider) => t.Code)
                    .NewWhen((t, code) => code.StartsWith("new"), false)
                .EndObjectRepository()
                .CustomClassRepository<Note, Guid>()
                .NoCallback()
                .EagerLoading()
                .DelegateDepot()
                    .CreateInstance(() => new Note())
                    .StoreIdentifier((n, id) => n.Id = id)
                    .Guid()
                    .EndDepot()
                .MapUsingDelegate()
                    .GetObjectDataUsing((n, name, registry) =>
                        name == "Id" || name == "orig__Id" ? registry.GetIdentifier<Note, Guid>(n) : name == "Text" ? n.Text : Missing.Value)
                    .ApplyDataUsing((data, n, registry) => n.Text = data.GetString("Text"))
                .CommandsFromTable(false, Component.CreateTable("Note").Key<Guid>("Id").NullableColumn<string>("Text"))
                .NoAttachingSupport()
                .EndObjectRepository()
                .End();

            // Declared outside the sessions so the second session can look it up by the Guid the
            // first one assigned.
            var note = new Note { Text = "hello" };
            using (var session = configuration.CreateSession())
            {
                var tag = new Tag { Code = "db", Title = "Databases" };
                session.Add(tag);
                session.Add(note);
                session.SaveAll();
                // The Guid depot has filled in a non-empty key by the time SaveAll returns.
                Assert.NotEqual(Guid.Empty, note.Id);
            }
            using (var session = configuration.CreateSession())
            {
                var tag = session.GetByIdentifier<Tag, string>("db");
                Assert.Equal("Databases", tag.Title);
                // Code db does not start with "new", so the tracked Tag is returned and takes the
                // copy's Title.
                Assert.Same(tag, session.Attach(new Tag { Code = "db", Title = "DB" }));
                Assert.Equal("DB", tag.Title);
                Assert.Equal("hello", session.GetByIdentifier<Note, Guid>(note.Id).Text);
            }
        }

        [Fact]
        public void IncrementalDepotCountsPastTheInt32Range()
        {
            // Incremental(int.MaxValue, 1L) on a long key: the next value is 2147483647 + 1 =
            // 2147483648, one past the Int32 maximum.
            var configuration = Connect(OverStoreFluent.Configure())
                .CustomClassRepository<Label, long>()
                .NoCallback()
                .EagerLoading()
                .DelegateDepot()
                    .CreateInstance(() => new Label())
                    .StoreIdentifier(l => l.Id, (l, id) => l.Id = id)
                    .Incremental(int.MaxValue, 1L)
                    .EndDepot()
                .WithMapper(Component.Mapper.Reflection<Label>())
                .CommandsFromTable(false, Component.CreateTable("Label").Key<long>("Id").NullableColumn<string>("Text"))
                .NoAttachingSupport()
                .EndObjectRepository()
                .End();
            using (var session = configuration.CreateSession())
            {
                var label = new Label { Text = "wide" };
                session.Add(label);
                // The identifier is checked straight after Add, before any save.
                Assert.Equal(2147483648L, label.Id);
            }
        }

        [Fact]
        public void ReflectionMapperReadsAndWritesProperties()
        {
            // The internal-key depot uses the Id property as the key, so an Id set by the caller
            // is kept. The reflection mapper supplies Id and Text from the Label properties of the
            // same names. Only the Text parameter is declared nullable.
            var configuration = Connect(OverStoreFluent.Configure())
                .CustomClassRepository<Label, long>()
                .WithDepot(Component.Depot.WithInternalKey<Label, long>("Id"))
                .WithMapper(Component.Mapper.Reflection<Label>())
                .CommandSet()
                    .SelectCommand().UseSqlCommand("SELECT Text FROM Label WHERE Id = @Id").Parameter("Id", DbType.Int64, false).EndCommand()
                    .InsertCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("INSERT INTO Label (Id, Text) VALUES (@Id, @Text)").Parameter("Id", DbType.Int64, false).Parameter("Text", DbType.String, true).EndCommand()
                    .UpdateCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("UPDATE Label SET Text = @Text WHERE Id = @Id").Parameter("Id", DbType.Int64, false).Parameter("Text", DbType.String, true).EndCommand()
                    .DeleteCommand().ExecuteWithResult(AdoCommandResultType.OutputParameters)
                        .UseSqlCommand("DELETE FROM Label WHERE Id = @Id").Parameter("Id", DbType.Int64, false).EndCommand()
                .EndObjectRepository()
                .End();
            using (var session = configuration.CreateSession())
            {
                // Row 5 comes from the seed script.
                var five = session.GetByIdentifier<Label, long>(5);
                Assert.Equal("five", five.Text);
                // Id 6 is set by the caller and kept by the depot; the insert writes it.
                var six = new Label { Id = 6, Text = "six" };
                session.Add(six);
                session.Save(six);
            }
            Assert.Equal("six", _Database.Scalar("SELECT Text FROM Label WHERE Id = 6"));
        }

        [Fact]
        public void RedirectServesTheBaseTypeFromTheDerivedTypesRepository()
        {
            // Only Dog has a repository; SetRedirect<Animal, int, Dog, int> sends Animal requests
            // to it.
            var configuration = Connect(OverStoreFluent.Configure())
                .CustomClassRepository<Dog, int>()
                .WithDepot(Component.Depot.WithInternalKey<Dog, int>("Id"))
                .MapUsingDelegate()
                    .GetObjectDataUsing((d, name, registry) =>
                        name == "Id" || name == "orig__Id" ? registry.GetIdentifier<Dog, int>(d) : name == "Name" ? d.Name : Missing.Value)
                    .ApplyDataUsing((data, d, registry) => d.Name = data.GetString("Name"))
                .CommandsFromTable(false, Component.CreateTable("Dog").Key<int>("Id").NullableColumn<string>("Name"))
                .EndObjectRepository()
                .SetRedirect<Animal, int, Dog, int>()
                .End();
            using (var session = configuration.CreateSession())
            {
                // Asking for Animal 1 yields a Dog loaded from the Dog table.
                var animal = session.GetByIdentifier<Animal, int>(1);
                Assert.IsType<Dog>(animal);
                // Both requests share one tracked instance.
                Assert.Same(animal, session.GetByIdentifier<Dog, int>(1));
                Assert.Equal("Rex", animal.Name);
                // Deleting through the base-type reference removes the Dog row.
                session.MarkAsDeleted(animal);
                session.Save(animal);
            }
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Dog"));
        }

        [Fact]
        public void StepsRejectMissingParts()
        {
            // Each case throws as soon as the bad argument is passed, before any End is called.
            var logger = OverStoreFluent.Configure();
            // A null connection string here, and a null formatting on the next line, both raise
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => logger.NoLogging().ConnectToDatabase<SqliteConnection>(null, ProcessOpenedReadersMode.ThrowException));
            Assert.Throws<ArgumentNullException>(() => logger.NoLogging().ConnectToDatabase<SqliteConnection>("Data Source=x", ProcessOpenedReadersMode.ThrowException, null));
            // A null storage configuration.
            Assert.Throws<ArgumentNullException>(() => logger.NoLogging().WithDataStorage(null));
            var repository = Connect(OverStoreFluent.Configure()).CustomClassRepository<Person, int>().NoCallback().EagerLoading();
            // A null depot passed to the repository step.
            Assert.Throws<ArgumentNullException>(() => repository.WithDepot(null));
            // A zero second argument to the sequence generator raises ArgumentException, not
            // ArgumentNullException.
            Assert.Throws<ArgumentException>(() => Component.IdentifierGenerator.Seq<Person>(1, 0));
            // An empty table name is reported as ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Connect(OverStoreFluent.Configure()).MapClassToTable<Person, int>(""));
            // A key property name that Person lacks raises ArgumentException.
            Assert.Throws<ArgumentException>(() => Component.Depot.WithInternalKey<Person, int>("Missing"));
        }
    }
}
