/*
 * Integration tests that run object repositories against a SQLite database built from Schema. The
 * constructor builds one session factory with two repositories. Person uses hand-written SQL, gets
 * its identifier from the database, and new instances get negative temporary identifiers first.
 * Tag uses commands built from a table description and uses its code as the key. xUnit creates a
 * new instance for each test, so each test gets its own TestDatabase and factory. Tests work
 * through sessions, then check rows with direct queries once the session is disposed.
 */
using System;
using System.Data;
using System.Reflection;
using OverStore.Configuration;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Configuration.ObjectRepository;
using OverStore.Configuration.ObjectRepository.ChangesTracker;
using OverStore.Configuration.ObjectRepository.CommandSet;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Configuration.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Configuration.ObjectRepository.IdentifierProvider;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.ObjectRepository.Reader;
using OverStore.Configuration.Storage;
using OverStore.Runtime;
using OverStore.Runtime.Storage;
using OverStore.Sql.TableSchema;
using OverStore.Stubs;
using Xunit;

namespace OverStore.Tests.ObjectRepository
{
    /// <summary>
    /// Entity for PersonRepository; Name is UNIQUE in the table, so a second 'Ann' fails to insert.
    /// </summary>
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Entity whose Code is both a property and the identifier the Tag repository stores and
    /// generates.
    /// </summary>
    public class Tag
    {
        public string Code { get; set; }
        public string Title { get; set; }
    }

    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// Seeding uses Ids 1 and 2, so SQLite assigns 3 to the next insert. The triggers add one
        /// Audit row per Person insert or update, and the final DELETE removes the rows the seed
        /// insert produced. Audit therefore starts empty, and counting it shows how many writes
        /// actually reached Person. No trigger fires on delete.
        /// </summary>
        internal const string Schema = @"
            CREATE TABLE Person (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL UNIQUE);
            CREATE TABLE Tag (Code TEXT PRIMARY KEY, Title TEXT);
            CREATE TABLE Audit (Action TEXT);
            CREATE TRIGGER PersonUpdated AFTER UPDATE ON Person BEGIN INSERT INTO Audit VALUES ('update'); END;
            CREATE TRIGGER PersonInserted AFTER INSERT ON Person BEGIN INSERT INTO Audit VALUES ('insert'); END;
            INSERT INTO Person (Id, Name) VALUES (1, 'Ann'), (2, 'Bob');
            DELETE FROM Audit;";

        /// <summary>
        /// Built per test instance from Schema and disposed in Dispose.
        /// </summary>
        private readonly TestDatabase _Database = new TestDatabase(Schema);

        private readonly IPersistenceSessionFactory _Factory;

        public RepositoryTests()
        {
            // Both repositories are registered on one factory, so every session created here can
            // persist Person and Tag.
            _Factory = OverStoreFluent.Configure()
                .WithLogger(null)
                .WithDataStorage(new AdoNetStorageConfiguration<SqlServerIdentitySqliteConnection> { ConnectionString = _Database.ConnectionString })
                .AddRepository(PersonRepository())
                .AddRepository(TagRepository())
                .End();
        }

        public void Dispose()
        {
            _Database.Dispose();
        }

        /// <summary>
        /// Each parameter name becomes a parameter of the same name. "Name" is typed String and
        /// every other name Int32, which covers Id and the reader's Name filter.
        /// </summary>
        internal static AdoNetCommandConfiguration Command(string sql, AdoCommandResultType resultType, params string[] parameters)
        {
            return new AdoNetCommandConfiguration
            {
                Sql = sql,
                ResultType = resultType,
                Parameters = Array.ConvertAll(parameters, p => new AdoNetParameter(p, false, p == "Name" ? DbType.String : DbType.Int32))
            };
        }

        /// <summary>
        /// Hand-written commands; the database generates the identifier, and new instances get
        /// negative temporary ones.
        /// </summary>
        internal static PersistenceObjectRepositoryConfiguration<Person, int> PersonRepository()
        {
            // The generator starts at 0 with increment -1, so Add hands out negative identifiers
            // that can never collide with the database's positive ones. StoreIdentifierCopy writes
            // whichever identifier is current into Person.Id. GetObjectData answers Id with the
            // registry's current identifier, not p.Id, and every unknown name with Missing.Value.
            return new PersistenceObjectRepositoryConfiguration<Person, int>
            {
                Depot = new DelegateDepotConfiguration<Person, int>
                {
                    StoreIdentifierCopy = (p, id) => p.Id = id,
                    IdentifierGenerator = new SequentialGeneratorConfiguration<Person> { StartingValue = 0, Increment = -1 }
                },
                Mapper = new DelegateMapperConfiguration<Person>
                {
                    GetObjectDataFunction = (p, name, registry) =>
                        name == "Id" ? registry.GetIdentifier<Person, int>(p) : name == "Name" ? p.Name : Missing.Value,
                    ApplyObjectDataFunction = (data, p, registry) =>
                    {
                        // Only the insert command returns NewId. last_insert_rowid() comes back as
                        // Int64 and is narrowed to int. PutNewIdentifier swaps the temporary
                        // identifier for the real one, so with Ids 1 and 2 seeded the added person
                        // ends with Id 3.
                        if (data.ContainsName("NewId"))
                            registry.PutNewIdentifier(p, (int)data.GetInt64("NewId"));
                        // The select returns only Name and the insert returns only NewId, so each
                        // column is applied only when present.
                        if (data.ContainsName("Name"))
                            p.Name = data.GetString("Name");
                    }
                },
                Commands = new TableCommandSetConfiguration
                {
                    CustomSelect = Command("SELECT Name FROM Person WHERE Id = @Id", AdoCommandResultType.DataReaderResultSet, "Id"),
                    CustomInsert = Command("INSERT INTO Person (Name) VALUES (@Name); SELECT last_insert_rowid() AS NewId", AdoCommandResultType.DataReaderResultSet, "Name"),
                    CustomUpdate = Command("UPDATE Person SET Name = @Name WHERE Id = @Id", AdoCommandResultType.OutputParameters, "Id", "Name"),
                    CustomDelete = Command("DELETE FROM Person WHERE Id = @Id", AdoCommandResultType.OutputParameters, "Id"),
                },
                ChangesTracker = new DelegateChangesTrackerConfiguration<Person, int, string> { GetStateFunc = p => p.Name },
                ParameterlessReader = new ParameterlessReaderConfiguration<Person, int>
                {
                    ReadCommand = Command("SELECT Id, Name FROM Person ORDER BY Id", AdoCommandResultType.DataReaderResultSet),
                    IdentifierProvider = IdColumn()
                },
                ParameterizedReaders = new[]
                {
                    new ParameterizedReaderConfiguration<Person, int, NameFilter>
                    {
                        // The filter's Prefix gets "%" appended, so Prefix "A" becomes "A%" and
                        // LIKE matches names starting with A. The query returns only Id, ordered
                        // by Id.
                        ReadCommand = Command("SELECT Id FROM Person WHERE Name LIKE @Name ORDER BY Id", AdoCommandResultType.DataReaderResultSet, "Name"),
                        ParameterMapper = new DelegateMapperConfiguration<NameFilter>
                        {
                            GetObjectDataFunction = (f, name, registry) => name == "Name" ? f.Prefix + "%" : Missing.Value,
                            ApplyObjectDataFunction = (data, f, registry) => { }
                        },
                        IdentifierProvider = IdColumn(),
                        UseResultSetForObjectConstruction = false
                    }
                }
            };
        }

        /// <summary>
        /// SQLite returns integer columns as Int64, so the Id column is read with GetInt64 and cast
        /// to int. Both Person readers share this.
        /// </summary>
        internal static DelegateIdentifierProviderConfiguration<int> IdColumn()
        {
            return new DelegateIdentifierProviderConfiguration<int> { ProvideIdentifier = r => (int)r.GetInt64("Id") };
        }

        /// <summary>
        /// Commands built from the table; the code is the identifier.
        /// </summary>
        private static PersistenceObjectRepositoryConfiguration<Tag, string> TagRepository()
        {
            // NextIdentifierFunc ignores the last identifier and returns the tag's own Code, so an
            // added tag with Code "net" gets identifier "net". The mapper answers orig__Code from
            // the registry's identifier and Code from the property, keeping the two apart. Apply
            // sets only Title, and the checksum tracker watches only Title, so a Title change
            // alone triggers an update.
            return new PersistenceObjectRepositoryConfiguration<Tag, string>
            {
                Depot = new DelegateDepotConfiguration<Tag, string>
                {
                    StoreIdentifierCopy = (t, code) => t.Code = code,
                    IdentifierGenerator = new DelegateGeneratorConfiguration<Tag, string> { NextIdentifierFunc = (t, last) => t.Code }
                },
                Mapper = new DelegateMapperConfiguration<Tag>
                {
                    GetObjectDataFunction = (t, name, registry) =>
                        name == "orig__Code" ? registry.GetIdentifier<Tag, string>(t) : name == "Code" ? t.Code : name == "Title" ? t.Title : Missing.Value,
                    ApplyObjectDataFunction = (data, t, registry) => t.Title = data.GetString("Title")
                },
                Commands = new TableCommandSetConfiguration
                {
                    TableSchema = new Table { Name = "Tag" }.Key<string>("Code").NullableColumn<string>("Title")
                },
                ChangesTracker = new ChecksumObjectChangesTrackerConfiguration<Tag, string> { Columns = new[] { "Title" } }
            };
        }

        /// <summary>
        /// The argument is appended to "SELECT COUNT(*) FROM ", so it is a table name optionally
        /// followed by WHERE. The result is cast to long because SQLite returns the count as Int64.
        /// </summary>
        private long Count(string sql)
        {
            return (long)_Database.Scalar("SELECT COUNT(*) FROM " + sql);
        }

        [Fact]
        public void AddedInstanceIsInsertedOnSave()
        {
            using (var session = _Factory.CreateSession())
            {
                var person = new Person { Name = "Cid" };
                session.Add(person);
                // Add has already assigned a temporary identifier from the 0, -1 sequence before
                // anything is written.
                Assert.True(person.Id < 0);

                session.Save(person);

                // The database assigned 3 after the seeded 1 and 2, and the temporary identifier
                // was replaced.
                Assert.Equal(3, person.Id);
                // The session finds the instance under its new identifier without loading another
                // copy.
                Assert.Same(person, session.GetByIdentifier<Person, int>(3));
            }
            // Checked after the session is disposed, so the row was really stored.
            Assert.Equal(1L, Count("Person WHERE Id = 3 AND Name = 'Cid'"));
        }

        [Fact]
        public void GetByIdentifierLoadsOnceAndReturnsTheSameInstance()
        {
            using (var session = _Factory.CreateSession())
            using (var other = _Factory.CreateSession())
            {
                var ann = session.GetByIdentifier<Person, int>(1);

                Assert.Equal("Ann", ann.Name);
                Assert.Equal(1, ann.Id);
                // A second lookup in the same session returns the cached instance instead of a new
                // one.
                Assert.Same(ann, session.GetByIdentifier<Person, int>(1));
                // Each session keeps its own instances, so another session loads a separate copy.
                Assert.NotSame(ann, other.GetByIdentifier<Person, int>(1));
                // An unknown identifier yields null here, while GetByIdentifier throws for the
                // same value on the next line.
                Assert.Null(session.GetByIdentifierOrDefault<Person, int>(42));
                Assert.Throws<PersistingRuntimeException>(() => session.GetByIdentifier<Person, int>(42));
            }
        }

        [Fact]
        public void ChangedInstanceIsUpdatedAndUnchangedOneIsNot()
        {
            using (var session = _Factory.CreateSession())
            {
                var bob = session.GetByIdentifier<Person, int>(2);
                // Saving an unchanged instance must not run UPDATE, which the empty Audit table
                // proves.
                session.Save(bob);
                Assert.Equal(0L, Count("Audit"));

                bob.Name = "Robert";
                session.Save(bob);
                // The first save refreshed the tracked Name, so this second save finds nothing
                // changed and Audit gets only one 'update' row.
                session.Save(bob);
            }
            Assert.Equal(1L, Count("Audit WHERE Action = 'update'"));
            Assert.Equal(1L, Count("Person WHERE Id = 2 AND Name = 'Robert'"));
        }

        [Fact]
        public void MarkedInstanceIsDeletedOnSaveAndAddedThenDeletedOneIsNeverWritten()
        {
            using (var session = _Factory.CreateSession())
            {
                var ann = session.GetByIdentifier<Person, int>(1);
                // MarkAsDeleted alone writes nothing; the DELETE runs on the following Save.
                session.MarkAsDeleted(ann);
                session.Save(ann);

                var ghost = new Person { Name = "Ghost" };
                // Ghost was never written, so marking it deleted just drops it. Audit staying
                // empty shows SaveAll issued no insert for it.
                session.Add(ghost);
                session.MarkAsDeleted(ghost);
                session.SaveAll();

                // A deleted instance is no longer returned by its identifier.
                Assert.Null(session.GetByIdentifierOrDefault<Person, int>(1));
            }
            Assert.Equal(0L, Count("Person WHERE Id = 1"));
            Assert.Equal(0L, Count("Audit"));

            // Deleted twice, a new instance is still new, and adding it again inserts it.
            using (var session = _Factory.CreateSession())
            {
                var cid = new Person { Name = "Cid" };
                session.Add(cid);
                session.MarkAsDeleted(cid);
                session.MarkAsDeleted(cid);
                session.Add(cid);
                session.Save(cid);
            }
            Assert.Equal(1L, Count("Person WHERE Name = 'Cid'"));
        }

        [Fact]
        public void ReloadReadsTheRowAgain()
        {
            using (var session = _Factory.CreateSession())
            {
                var bob = session.GetByIdentifier<Person, int>(2);
                // The row is changed directly in the database, outside the session.
                _Database.Execute("UPDATE Person SET Name = 'Bobby' WHERE Id = 2");

                // Reload reads the row again and applies the new Name to the same instance,
                // returning true.
                Assert.True(session.Reload(bob));
                Assert.Equal("Bobby", bob.Name);

                _Database.Execute("DELETE FROM Person WHERE Id = 2");
                // Once the row is gone, Reload returns false.
                Assert.False(session.Reload(bob));
            }
        }

        [Fact]
        public void SessionScopeCommitsWhenCompletedAndRollsBackOtherwise()
        {
            using (var session = _Factory.CreateSession())
            {
                var kept = new Person { Name = "Kept" };
                var lost = new Person { Name = "Lost" };
                using (var scope = session.OpenScope())
                {
                    session.Add(kept);
                    session.Save(kept);
                    // Complete commits the scope, so Kept stays in the table and keeps its
                    // database identifier.
                    scope.Complete();
                }
                // This scope is disposed without Complete, so its insert is rolled back.
                using (session.OpenScope())
                {
                    session.Add(lost);
                    session.Save(lost);
                }

                Assert.True(kept.Id > 0);
                // The rollback also restores Lost's temporary negative identifier instead of
                // leaving the rolled-back database value.
                Assert.True(lost.Id < 0);
            }
            Assert.Equal(1L, Count("Person WHERE Name = 'Kept'"));
            Assert.Equal(0L, Count("Person WHERE Name = 'Lost'"));
        }

        [Fact]
        public void InstanceSavedTwiceInOneScopeIsWrittenOnce()
        {
            using (var session = _Factory.CreateSession())
            {
                var cid = new Person { Name = "Cid" };
                session.Add(cid);
                using (var scope = session.OpenScope())
                {
                    session.Save(cid);
                    // Within one scope the second Save writes nothing. A second INSERT would also
                    // break the UNIQUE Name.
                    session.Save(cid);
                    scope.Complete();
                }
            }
            // One row shows the instance was inserted once and the completed scope committed it.
            Assert.Equal(1L, Count("Person WHERE Name = 'Cid'"));
        }

        [Fact]
        public void FailedInsertLeavesNewIdentifiersAndStatesAsTheyWere()
        {
            using (var session = _Factory.CreateSession())
            {
                var first = new Person { Name = "First" };
                var duplicate = new Person { Name = "Ann" };
                session.Add(first);
                session.Add(duplicate);

                using (session.OpenScope())
                {
                    // Inside the scope First is inserted and gets Id 3 from the database.
                    session.Save(first);
                    // Name 'Ann' breaks the UNIQUE constraint, so the insert fails.
                    Assert.Throws<PersistingRuntimeException>(() => session.Save(duplicate));
                }
                // The scope was not completed, so First's insert is rolled back with it.
                Assert.Equal(0L, Count("Person WHERE Name = 'First'"));

                // The identifier the rolled back insert got now belongs to another row; the
                // instance is still new, so deleting it writes nothing.
                _Database.Execute("INSERT INTO Person (Id, Name) VALUES (3, 'Eve')");
                session.MarkAsDeleted(first);
                session.Save(first);
            }
            // Eve's row with Id 3 survives, so no DELETE ran for the Id that First held before the
            // rollback.
            Assert.Equal(1L, Count("Person WHERE Id = 3"));
        }

        [Fact]
        public void TableCommandSetWritesAndReadsThroughGeneratedSql()
        {
            using (var session = _Factory.CreateSession())
            {
                var tag = new Tag { Code = "net", Title = ".NET" };
                session.Add(tag);
                // SaveAll inserts the added tag through the SQL generated from the table
                // description.
                session.SaveAll();
                tag.Title = "dotnet";
                // Only Title changed, and the checksum over Title makes this Save issue an update
                // keyed by orig__Code "net".
                session.Save(tag);
            }
            Assert.Equal(1L, Count("Tag WHERE Code = 'net' AND Title = 'dotnet'"));
            using (var session = _Factory.CreateSession())
            {
                // A fresh session loads the tag through the generated select by code.
                var tag = session.GetByIdentifier<Tag, string>("net");
                Assert.Equal("dotnet", tag.Title);
                session.MarkAsDeleted(tag);
                session.Save(tag);
            }
            // The generated delete removed the only tag.
            Assert.Equal(0L, Count("Tag"));
        }
    }
}
