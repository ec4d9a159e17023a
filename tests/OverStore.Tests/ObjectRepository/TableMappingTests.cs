/*
 * Tests tables mapped through the fluent builder against SQLite. City gets database keys, with
 * negative temporaries from a 0, -1 sequence, and a required Name that has its own error message.
 * Street gets keys from a sequence that starts at 100 with step 1, so the first is 101. It also
 * has a nullable City reference, a nullable Zip and a Houses collection. House gets keys from a
 * sequence starting at 1000 and a reader that loads the houses of one Street. Tests save through
 * sessions, then verify with direct SQL or by loading again in a new session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Configuration.Components;
using OverStore.Runtime;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Sql;
using OverStore.Stubs;
using Xunit;

namespace OverStore.Tests.ObjectRepository
{
    public class City
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The constructor creates Houses and its setter is private, so the list is never null for the
    /// collection mapping.
    /// </summary>
    public class Street
    {
        public Street()
        {
            Houses = new List<House>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public City City { get; set; }
        public int? Zip { get; set; }
        public List<House> Houses { get; private set; }
    }

    /// <summary>
    /// StreetId is filled by Street's collection mapping from the owning street's identifier.
    /// </summary>
    public class House
    {
        public int Id { get; set; }
        public int StreetId { get; set; }
        public long Number { get; set; }
    }

    public class TableMappingTests : IDisposable
    {
        /// <summary>
        /// Oslo takes Id 1, so the next database-generated City key is 2.
        /// </summary>
        private readonly TestDatabase _Database = new TestDatabase(@"
            CREATE TABLE City (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);
            CREATE TABLE Street (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, CityId INTEGER NULL, Zip INTEGER NULL);
            CREATE TABLE House (Id INTEGER PRIMARY KEY, StreetId INTEGER NOT NULL, Number INTEGER);
            INSERT INTO City VALUES (1, 'Oslo');");

        private readonly IPersistenceSessionFactory _Factory;

        /// <summary>
        /// SQL Server formatting on a connection that reads SCOPE_IDENTITY() as last_insert_rowid().
        /// </summary>
        public TableMappingTests()
        {
            // The collection mapping copies the street's identifier into each house's StreetId.
            // The House reader binds @StreetId from the street's identifier and orders rows by
            // Number.
            _Factory = OverStoreFluent.Configure()
                .NoLogging()
                .ConnectToDatabase<SqlServerIdentitySqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders, new SqlServerFormatting())
                .MapClassToTable<City, int>("City")
                    .MapDbGeneratedKey("Id", c => c.Id, (c, id) => c.Id = id, Component.IdentifierGenerator.Seq<City>(0, -1))
                    .MapScalarValue("Name", c => c.Name, (c, name) => c.Name = name, "A city needs a name.")
                    .EndTableMapping()
                .MapClassToTable<Street, int>("Street")
                    .MapKey("Id", s => s.Id, (s, id) => s.Id = id, Component.IdentifierGenerator.Seq<Street>(100, 1))
                    .MapScalarValue("Name", s => s.Name, (s, name) => s.Name = name)
                    .MapNullableReference<City, int>("CityId", s => s.City, (s, city) => s.City = city)
                    .MapNullableScalarValue("Zip", s => s.Zip, (s, zip) => s.Zip = zip)
                    .MapCollection(s => s.Houses, (s, house, provider) => house.StreetId = provider.GetIdentifier<Street, int>(s), true)
                    .EndTableMapping()
                .MapClassToTable<House, int>("House")
                    .MapKey("Id", h => h.Id, (h, id) => h.Id = id, Component.IdentifierGenerator.Seq<House>(1000, 1))
                    .MapScalarValue("StreetId", h => h.StreetId, (h, id) => h.StreetId = id)
                    .MapScalarValue("Number", h => h.Number, (h, number) => h.Number = number)
                    .ParameterizedReader<Street>(true)
                        .ReadCommand().UseSqlCommand("SELECT Id, StreetId, Number FROM House WHERE StreetId = @StreetId ORDER BY Number").Parameter("StreetId", DbType.Int32, false).EndCommand()
                        .DelegateMapper((s, name, registry) => name == "StreetId" ? registry.GetIdentifier<Street, int>(s) : Missing.Value)
                        .DelegateIdentifierProvider(r => (int)r.GetInt64("Id"))
                        .EndReader()
                    .EndTableMapping()
                .End();
        }

        public void Dispose()
        {
            _Database.Dispose();
        }

        [Fact]
        public void DatabaseGeneratedKeyReplacesTheTemporaryOne()
        {
            using (var session = _Factory.CreateSession())
            {
                var bergen = new City { Name = "Bergen" };
                session.Add(bergen);
                // Before saving, the city holds a temporary identifier from the 0, -1 sequence.
                Assert.True(bergen.Id < 0);

                session.Save(bergen);

                // The database assigned 2 after Oslo's 1, replacing the temporary key.
                Assert.Equal(2, bergen.Id);
                Assert.Same(bergen, session.GetByIdentifier<City, int>(2));
            }
            Assert.Equal("Bergen", _Database.Scalar("SELECT Name FROM City WHERE Id = 2"));
        }

        [Fact]
        public void GeneratedKeyReferenceAndNullValueAreWrittenAndReadBack()
        {
            using (var session = _Factory.CreateSession())
            {
                var main = new Street { Name = "Main", City = session.GetByIdentifier<City, int>(1) };
                session.Add(main);
                session.Save(main);
                // Street keys come from the sequence starting at 100 with step 1, so the first one
                // is 101.
                Assert.Equal(101, main.Id);
            }
            // The reference is written as CityId 1, and the unset Zip is stored as NULL.
            Assert.Equal(1L, _Database.Scalar("SELECT COUNT(*) FROM Street WHERE Id = 101 AND CityId = 1 AND Zip IS NULL"));

            // Inserted directly with a NULL CityId and Zip 4000 to test reading both cases.
            _Database.Execute("INSERT INTO Street VALUES (7, 'Side', NULL, 4000)");
            using (var session = _Factory.CreateSession())
            {
                var main = session.GetByIdentifier<Street, int>(101);
                // The loaded reference resolves to the session's cached Oslo instance.
                Assert.Same(session.GetByIdentifier<City, int>(1), main.City);
                Assert.Null(main.Zip);

                var side = session.GetByIdentifier<Street, int>(7);
                Assert.Null(side.City);
                Assert.Equal(4000, side.Zip);
            }
        }

        [Fact]
        public void ReferenceOfTheWizardIsSavedBeforeItsOwnerAndAMissingOneLoadsAsNull()
        {
            // Street uses a custom repository. Its hierarchy declares City as a reference, so a
            // new City is saved before the street that points to it. Street keys are taken from
            // the internal Id. The delegate mapper answers both Id and orig__Id with the
            // registry's identifier, and CityId with the City's identifier.
            var configuration = OverStoreFluent.Configure()
                .NoLogging()
                .ConnectToDatabase<SqlServerIdentitySqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders, new SqlServerFormatting())
                .MapClassToTable<City, int>("City")
                    .MapDbGeneratedKey("Id", c => c.Id, (c, id) => c.Id = id, Component.IdentifierGenerator.Seq<City>(0, -1))
                    .MapScalarValue("Name", c => c.Name, (c, name) => c.Name = name)
                    .EndTableMapping()
                .CustomClassRepository<Street, int>()
                .Hierarchy()
                    .Reference(s => s.City)
                    .EndHierarchy()
                .EagerLoading()
                .WithDepot(Component.Depot.WithInternalKey<Street, int>("Id"))
                .MapUsingDelegate()
                    .GetObjectDataUsing((s, name, registry) =>
                        name == "Id" || name == "orig__Id" ? registry.GetIdentifier<Street, int>(s) : name == "Name" ? s.Name : name == "CityId" ? registry.GetIdentifier<City, int>(s.City) : Missing.Value)
                    .ApplyDataUsing((data, s, registry) =>
                    {
                        s.Name = data.GetString("Name");
                        // The City is resolved only when not already set. CityId is converted to
                        // int before the lookup.
                        if (s.City == null)
                            s.City = registry.GetInstance<City, int>((int?)Convert.ToInt32(data.GetValue("CityId")));
                    })
                .CommandsFromTable(false, Component.CreateTable("Street").Key<int>("Id").Column<string>("Name").Column<int>("CityId"))
                .EndObjectRepository()
                .End();
            using (var session = configuration.CreateSession())
            {
                // Bergen has no identifier yet. Saving Harbour must save Bergen first, and Bergen
                // gets database key 2 after Oslo.
                var harbour = new Street { Id = 5, Name = "Harbour", City = new City { Name = "Bergen" } };
                session.Add(harbour);
                session.Save(harbour);
            }
            Assert.Equal(2L, _Database.Scalar("SELECT CityId FROM Street WHERE Id = 5"));

            // CityId 99 matches no City row, and the test expects the reference to load as null
            // rather than fail.
            _Database.Execute("INSERT INTO Street VALUES (6, 'Nowhere', 99, NULL)");
            using (var session = configuration.CreateSession())
                Assert.Null(session.GetByIdentifier<Street, int>(6).City);
        }

        [Fact]
        public void MappedCollectionIsSavedAndLoadedWithItsOwner()
        {
            using (var session = _Factory.CreateSession())
            {
                var street = new Street { Name = "Long" };
                street.Houses.Add(new House { Number = 3 });
                street.Houses.Add(new House { Number = 1 });
                // Adding the street with two new houses. Saving it also saves the houses with
                // StreetId 101.
                session.Add(street);
                session.Save(street);
            }
            using (var session = _Factory.CreateSession())
            {
                var street = session.GetByIdentifier<Street, int>(101);
                // Houses come back ordered by Number, so inserted as 3 and 1 they load as 1, 3.
                Assert.Equal(new long[] { 1, 3 }, street.Houses.Select(h => h.Number));
                Assert.All(street.Houses, h => Assert.Equal(101, h.StreetId));
            }
        }

        [Fact]
        public void StorageWithoutFormattingUsesTheDefaultFormatting()
        {
            // No formatting argument is passed. City uses a plain key with a 0, 1 sequence, and
            // reading the seeded row is enough to show the storage works.
            var configuration = OverStoreFluent.Configure()
                .NoLogging()
                .ConnectToDatabase<SqlServerIdentitySqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders)
                .MapClassToTable<City, int>("City")
                    .MapKey("Id", c => c.Id, (c, id) => c.Id = id, Component.IdentifierGenerator.Seq<City>(0, 1))
                    .MapScalarValue("Name", c => c.Name, (c, name) => c.Name = name)
                    .EndTableMapping()
                .End();
            using (var session = configuration.CreateSession())
                Assert.Equal("Oslo", session.GetByIdentifier<City, int>(1).Name);
        }

        [Fact]
        public void NullValueOfAMappingThatForbidsItFailsWithItsMessage()
        {
            using (var session = _Factory.CreateSession())
            {
                var nameless = new City();
                session.Add(nameless);
                // The null Name fails the mapping's rule, and the exception carries the message
                // given in MapScalarValue.
                var error = Assert.Throws<PersistingRuntimeException>(() => session.Save(nameless));
                Assert.Equal("A city needs a name.", error.Message);
            }
            // Only Oslo remains, so the failed save wrote nothing.
            Assert.Equal(1L, _Database.Scalar("SELECT COUNT(*) FROM City"));
        }
    }
}
