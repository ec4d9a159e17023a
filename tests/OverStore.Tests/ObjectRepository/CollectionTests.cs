/*
 * Tests cover collection handling: saving and reloading a caller-owned list of Items, and a Basket
 * aggregate whose Items list is saved, loaded and deleted with it. The constructor builds both
 * repositories from configuration objects set directly and joins them into one session factory.
 * Items() returns the Item repository so the hierarchy test can reuse it with the fluent builder.
 * Items link to baskets through BasketId, which the aggregate's RestoreRelation writes and the
 * Item reader that takes a Basket filters on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Configuration.Components;
using OverStore.Configuration.ObjectRepository;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Configuration.ObjectRepository.ChangesTracker;
using OverStore.Configuration.ObjectRepository.CommandSet;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Configuration.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.ObjectRepository.Reader;
using OverStore.Configuration.Storage;
using OverStore.Runtime;
using OverStore.Runtime.Storage;
using OverStore.Sql;
using OverStore.Sql.TableSchema;
using OverStore.Stubs;
using Xunit;

namespace OverStore.Tests.ObjectRepository
{
    /// <summary>
    /// Aggregate root; its constructor creates the Items list the aggregate saves and fills.
    /// </summary>
    public class Basket
    {
        public Basket()
        {
            Items = new List<Item>();
        }

        public int Id { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// The list object is created once and cannot be swapped from outside the class.
        /// </summary>
        public List<Item> Items { get; private set; }
    }

    /// <summary>
    /// Child row; BasketId links it to its Basket and is 0 for the seeded items, which belong to
    /// none.
    /// </summary>
    public class Item
    {
        public int Id { get; set; }
        public int BasketId { get; set; }
        public string Product { get; set; }
    }

    public class CollectionTests : IDisposable
    {
        /// <summary>
        /// Items 1 and 2 (apple, pear) have BasketId 0 and no Basket row. Product is NOT NULL,
        /// which the failed-save test relies on.
        /// </summary>
        private readonly TestDatabase _Database = new TestDatabase(@"
            CREATE TABLE Basket (Id INTEGER PRIMARY KEY, Owner TEXT);
            CREATE TABLE Item (Id INTEGER PRIMARY KEY, BasketId INTEGER NOT NULL, Product TEXT NOT NULL);
            INSERT INTO Item VALUES (1, 0, 'apple'), (2, 0, 'pear');");

        /// <summary>
        /// Session factory built in the constructor, once per test instance, from both
        /// repositories.
        /// </summary>
        private readonly IPersistenceSessionFactory _Factory;

        public CollectionTests()
        {
            // The sequence starts at 100, and the first generated basket Id is 101, as the
            // aggregate test checks. Change tracking compares Owner only. The callback manager
            // ties Items to the basket: RestoreRelation writes the basket's identifier into each
            // item's BasketId. UseInstanceAsReloadParameter is set, and the only Item reader that
            // takes a parameter takes a Basket.
            var baskets = new PersistenceObjectRepositoryConfiguration<Basket, int>
            {
                Depot = new DelegateDepotConfiguration<Basket, int>
                {
                    StoreIdentifierCopy = (b, id) => b.Id = id,
                    IdentifierGenerator = new SequentialGeneratorConfiguration<Basket> { StartingValue = 100 }
                },
                Mapper = new DelegateMapperConfiguration<Basket>
                {
                    GetObjectDataFunction = (b, name, registry) =>
                        name == "Id" || name == "orig__Id" ? registry.GetIdentifier<Basket, int>(b) : name == "Owner" ? b.Owner : Missing.Value,
                    ApplyObjectDataFunction = (data, b, registry) => b.Owner = data.GetString("Owner")
                },
                Commands = new TableCommandSetConfiguration
                {
                    TableSchema = new Table { Name = "Basket" }.Key<int>("Id").Column<string>("Owner")
                },
                ChangesTracker = new DelegateChangesTrackerConfiguration<Basket, int, string> { GetStateFunc = b => b.Owner },
                CallbackManager = new CollectionAggregateConfiguration<Basket, Item>
                {
                    GetCollectionAggregate = b => b.Items,
                    RestoreRelation = (b, item, provider) => item.BasketId = provider.GetIdentifier<Basket, int>(b),
                    UseInstanceAsReloadParameter = true
                }
            };
            // No logger; storage goes through SqlServerIdentitySqliteConnection over the test
            // database.
            _Factory = OverStoreFluent.Configure()
                .WithLogger(null)
                .WithDataStorage(new AdoNetStorageConfiguration<SqlServerIdentitySqliteConnection> { ConnectionString = _Database.ConnectionString })
                .AddRepository(baskets)
                .AddRepository(Items())
                .End();
        }

        /// <summary>
        /// Item repository, internal so the hierarchy test can reuse it. Its sequence starts at
        /// 1000, so the first new item gets 1001. The change state joins BasketId and Product, for
        /// example "0|pear", so a change to either one counts.
        /// </summary>
        internal static PersistenceObjectRepositoryConfiguration<Item, int> Items()
        {
            const string selectItems = "SELECT Id, BasketId, Product FROM Item";
            return new PersistenceObjectRepositoryConfiguration<Item, int>
            {
                Depot = new DelegateDepotConfiguration<Item, int>
                {
                    StoreIdentifierCopy = (i, id) => i.Id = id,
                    IdentifierGenerator = new SequentialGeneratorConfiguration<Item> { StartingValue = 1000 }
                },
                Mapper = new DelegateMapperConfiguration<Item>
                {
                    GetObjectDataFunction = (i, name, registry) =>
                        name == "Id" || name == "orig__Id" ? registry.GetIdentifier<Item, int>(i) : name == "BasketId" ? i.BasketId : name == "Product" ? i.Product : Missing.Value,
                    ApplyObjectDataFunction = (data, i, registry) =>
                    {
                        // Convert.ToInt32 accepts whatever integer type the storage hands back,
                        // where an unboxing cast to int would succeed only on a boxed int.
                        i.BasketId = Convert.ToInt32(data.GetValue("BasketId"));
                        i.Product = data.GetString("Product");
                    }
                },
                Commands = new TableCommandSetConfiguration
                {
                    TableSchema = new Table { Name = "Item" }.Key<int>("Id").Column<int>("BasketId").Column<string>("Product")
                },
                ChangesTracker = new DelegateChangesTrackerConfiguration<Item, int, string> { GetStateFunc = i => i.BasketId + "|" + i.Product },
                ParameterlessReader = new ParameterlessReaderConfiguration<Item, int>
                {
                    ReadCommand = RepositoryTests.Command(selectItems + " ORDER BY Id", AdoCommandResultType.DataReaderResultSet),
                    IdentifierProvider = RepositoryTests.IdColumn()
                },
                ParameterizedReaders = new[]
                {
                    new ParameterizedReaderConfiguration<Item, int, Basket>
                    {
                        // Returns one basket's items in Id order. Its parameter mapper gives the
                        // basket's identifier for the name BasketId and Missing.Value for any
                        // other name, and writes nothing back.
                        ReadCommand = RepositoryTests.Command(selectItems + " WHERE BasketId = @BasketId ORDER BY Id", AdoCommandResultType.DataReaderResultSet, "BasketId"),
                        ParameterMapper = new DelegateMapperConfiguration<Basket>
                        {
                            GetObjectDataFunction = (b, name, registry) => name == "BasketId" ? registry.GetIdentifier<Basket, int>(b) : Missing.Value,
                            ApplyObjectDataFunction = (data, b, registry) => { }
                        },
                        IdentifierProvider = RepositoryTests.IdColumn()
                    }
                }
            };
        }

        public void Dispose()
        {
            _Database.Dispose();
        }

        [Fact]
        public void HierarchyOfTheWizardKeepsTheCollectionWithTheParent()
        {
            // The same basket setup built through the fluent builder. Hierarchy().Collection
            // registers the Items list with the same RestoreRelation as the constructor, and the
            // internal-key depot keeps an Id set by the caller.
            var configuration = OverStoreFluent.Configure()
                .NoLogging()
                .ConnectToDatabase<SqlServerIdentitySqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders, new SqlServerFormatting())
                .AddRepository(Items())
                .CustomClassRepository<Basket, int>()
                .Hierarchy()
                    .Collection<Item>(b => b.Items, (b, item, provider) => item.BasketId = provider.GetIdentifier<Basket, int>(b), true)
                    .EndHierarchy()
                .EagerLoading()
                .WithDepot(Component.Depot.WithInternalKey<Basket, int>("Id"))
                .MapUsingDelegate()
                    .GetObjectDataUsing((b, name, registry) =>
                        name == "Id" || name == "orig__Id" ? registry.GetIdentifier<Basket, int>(b) : name == "Owner" ? b.Owner : Missing.Value)
                    .ApplyDataUsing((data, b, registry) => b.Owner = data.GetString("Owner"))
                .CommandsFromTable(false, Component.CreateTable("Basket").Key<int>("Id").Column<string>("Owner"))
                .EndObjectRepository()
                .End();
            using (var session = configuration.CreateSession())
            {
                // Id 9 is set by the caller. Saving the basket writes its new item too, and the
                // second session finds that item through basket 9.
                var basket = new Basket { Id = 9, Owner = "Eve" };
                basket.Items.Add(new Item { Product = "date" });
                session.Add(basket);
                session.Save(basket);
            }
            using (var session = configuration.CreateSession())
                Assert.Equal("date", session.GetByIdentifier<Basket, int>(9).Items.Single().Product);
        }

        private string Products()
        {
            // Renders the Item table as Id:Product pairs, joined by commas in Id order (for
            // example "2:Pear,1001:plum"), so one string compares the whole table.
            return (string)_Database.Scalar("SELECT group_concat(Id || ':' || Product, ',') FROM (SELECT * FROM Item ORDER BY Id)");
        }

        [Fact]
        public void SavedCollectionInsertsNewUpdatesChangedAndDeletesRemovedItems()
        {
            using (var session = _Factory.CreateSession())
            {
                var list = new List<Item>();
                // With no parameter, the list is filled from the parameterless reader with all
                // items in Id order.
                session.ReloadCollection(list);
                Assert.Equal(new[] { "apple", "pear" }, list.Select(i => i.Product));

                // Removing apple, renaming pear and adding plum make the save delete row 1, update
                // row 2 and insert plum with the first generated Id, 1001.
                list.RemoveAt(0);
                list[0].Product = "Pear";
                list.Add(new Item { Product = "plum" });
                session.SaveCollection(list);
                Assert.Equal("2:Pear,1001:plum", Products());

                // A second scope saves the same list again.
                list[1].Product = "Plum";
                // Saving the list again writes plum's new name and leaves the other rows
                // unchanged.
                session.SaveCollection(list);
                Assert.Equal("2:Pear,1001:Plum", Products());

                // A filtered sequence is rejected in place of the list itself, even though here
                // the filter keeps both items (Ids 2 and 1001).
                Assert.Throws<ArgumentException>(() => session.SaveCollection(list.Where(i => i.Id > 1)));
            }
        }

        [Fact]
        public void SaveCollectionAfterAFailedOneWritesTheItems()
        {
            using (var session = _Factory.CreateSession())
            {
                // The second item has no Product, and the Product column is NOT NULL, so the first
                // save fails.
                var list = new List<Item> { new Item { Product = "fig" }, new Item() };
                Assert.Throws<PersistingRuntimeException>(() => session.SaveCollection(list));
                list[1].Product = "kiwi";
                // Once the item has a Product, saving again writes both items; each appears once,
                // with Ids 1001 and 1002, and the seeded rows stay.
                session.SaveCollection(list);
            }
            Assert.Equal("1:apple,2:pear,1001:fig,1002:kiwi", Products());
        }

        [Fact]
        public void ReloadByParameterFillsTheCollectionFromTheReader()
        {
            // Basket 7 and its item 3 are written directly, outside the repositories.
            _Database.Execute("INSERT INTO Basket VALUES (7, 'Bob'); INSERT INTO Item VALUES (3, 7, 'fig')");
            using (var session = _Factory.CreateSession())
            {
                // The placeholder item is dropped: after the reload, the list holds only basket
                // 7's item.
                var list = new List<Item> { new Item() };
                // Passing the basket selects the Item reader parameterized by Basket, which
                // filters on BasketId 7.
                session.ReloadCollection(list, session.GetByIdentifier<Basket, int>(7));
                Assert.Equal("fig", list.Single().Product);
            }
        }

        [Fact]
        public void AggregateSavesLoadsAndDeletesChildrenWithTheParent()
        {
            using (var session = _Factory.CreateSession())
            {
                // No Id is set, so the basket sequence assigns 101, and on save RestoreRelation
                // gives both items BasketId 101.
                var basket = new Basket { Owner = "Ann" };
                basket.Items.Add(new Item { Product = "kiwi" });
                basket.Items.Add(new Item { Product = "lime" });
                session.Add(basket);
                session.Save(basket);
            }
            Assert.Equal(2L, _Database.Scalar("SELECT COUNT(*) FROM Item WHERE BasketId = 101"));

            using (var session = _Factory.CreateSession())
            {
                // Loading the basket in a new session fills Items with the rows whose BasketId is
                // 101, in Id order.
                var basket = session.GetByIdentifier<Basket, int>(101);
                Assert.Equal(new[] { "kiwi", "lime" }, basket.Items.Select(i => i.Product));
                Assert.All(basket.Items, i => Assert.Equal(101, i.BasketId));

                // Removing an item from the list and saving the basket deletes that item's row.
                basket.Items.RemoveAt(0);
                session.Save(basket);
                Assert.Equal(1L, _Database.Scalar("SELECT COUNT(*) FROM Item WHERE BasketId = 101"));

                // Deleting the basket deletes its remaining items as well.
                session.MarkAsDeleted(basket);
                session.Save(basket);
            }
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Item WHERE BasketId = 101"));
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Basket"));
        }
    }
}
