/*
 * Tests swap single parts into the Person repository from RepositoryTests: readers, attacher,
 * error transformer, callbacks and a deferred loader. Session wraps one repository configuration
 * in a factory over plain SqliteConnection with no logger and opens a session. Each test changes
 * one part of a fresh repository configuration before passing it in. QueueLoader is both the
 * configuration and the component, so the test holds the same object the repository uses and can
 * run its queued loads by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using OverStore.Configuration;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Configuration.ComponentModel;
using OverStore.Configuration.Components;
using OverStore.Configuration.ObjectRepository;
using OverStore.Configuration.ObjectRepository.Attacher;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Configuration.ObjectRepository.ErrorTransformer;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.Storage;
using OverStore.Exceptions;
using OverStore.Runtime;
using OverStore.Runtime.ObjectRepository.CallbackManager;
using OverStore.Runtime.ObjectRepository.DeferredLoader;
using OverStore.Runtime.ObjectRepository.ErrorTransformer;
using OverStore.Runtime.ObjectRepository.Reader;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Storage;
using Xunit;

namespace OverStore.Tests.ObjectRepository
{
    /// <summary>
    /// Parameter type for the Person reader that filters names by prefix.
    /// </summary>
    public class NameFilter
    {
        public string Prefix { get; set; }
    }

    /// <summary>
    /// Deferred loader handed in by the caller: it keeps instances to load later.
    /// </summary>
    public sealed class QueueLoader : IDeferredLoader<Person>, IComponentConfiguration<IDeferredLoader<Person>>
    {
        /// <summary>
        /// Load actions waiting to run; each one captures the instance it was asked to load.
        /// </summary>
        public readonly List<Action> Pending = new List<Action>();

        public bool IsEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Reports waiting whenever the queue is non-empty, whatever instance is asked about.
        /// </summary>
        public bool IsWaitForLoading(Person instance)
        {
            return Pending.Count > 0;
        }

        /// <summary>
        /// Queues the load instead of running it and returns true; the load happens only when the
        /// test invokes the queued action.
        /// </summary>
        public bool LoadOrDelay(Person instance, Func<Person, bool> loadAction)
        {
            Pending.Add(() => loadAction(instance));
            return true;
        }

        /// <summary>
        /// Returns itself, so the configuration and the runtime component are the same object.
        /// </summary>
        public IDeferredLoader<Person> CreateComponent(IOverStoreContext context)
        {
            return this;
        }
    }

    public class RepositoryPartsTests : IDisposable
    {
        private readonly TestDatabase _Database = new TestDatabase(RepositoryTests.Schema);

        public void Dispose()
        {
            _Database.Dispose();
        }

        /// <summary>
        /// Builds a factory around one repository and opens a session; the caller disposes it.
        /// </summary>
        private IPersistenceSession Session(PersistenceObjectRepositoryConfiguration<Person, int> repository)
        {
            return OverStoreFluent.Configure()
                .WithLogger(null)
                .WithDataStorage(new AdoNetStorageConfiguration<SqliteConnection> { ConnectionString = _Database.ConnectionString })
                .AddRepository(repository)
                .End()
                .CreateSession();
        }

        [Fact]
        public void ReadersReturnTrackedInstancesForTheirRows()
        {
            using (var session = Session(RepositoryTests.PersonRepository()))
            {
                // Bob is loaded and changed before the reader runs.
                var bob = session.GetByIdentifier<Person, int>(2);
                bob.Name = "Changed";

                // The reader yields the tracked Bob with his unsaved Name intact, and Ann with the
                // Name from her row.
                var all = session.CreateReader<Person>().ToList();
                Assert.Equal(new[] { 1, 2 }, all.Select(p => p.Id));
                Assert.Same(bob, all[1]);
                Assert.Equal("Changed", bob.Name);
                Assert.Equal("Ann", all[0].Name);

                // The NameFilter reader returns the instance the parameterless reader already
                // produced.
                var found = session.CreateReader<Person, NameFilter>(new NameFilter { Prefix = "A" }).Single();
                Assert.Same(all[0], found);

                // The enumerator's concrete type is ResultSetEnumerator; it is compared with null
                // on both sides of ==.
                var rows = (ResultSetEnumerator<Person, int>)session.CreateReader<Person>().GetEnumerator();
                Assert.False(rows == null);
                Assert.False(null == rows);

                // No reader takes a string parameter, so asking for one fails, and the message
                // names the parameter type.
                var error = Assert.Throws<PersistingRuntimeException>(() => session.CreateReader<Person, string>("A"));
                Assert.Contains("System.String", error.Message);
            }
        }

        [Fact]
        public void AttachReturnsTheTrackedInstanceForADetachedCopy()
        {
            var repository = RepositoryTests.PersonRepository();
            // The attacher reads the identifier from Id, treats Id 0 as new, requests a generated
            // identifier, and reports the data as changed on every call.
            repository.Attacher = new DelegateAttacherConfiguration<Person, int>
            {
                ProvideAttachInfo = (p, provider, info) =>
                {
                    info.Identifier = p.Id;
                    info.IsInstanceNew = p.Id == 0;
                    info.GenerateNewIdentifier = true;
                    info.AreInstanceDataChanged = true;
                }
            };
            using (var session = Session(repository))
            {
                var ann = session.GetByIdentifier<Person, int>(1);
                // Id 1 is already tracked, so the tracked Ann comes back with the copy's Name.
                var attached = session.Attach(new Person { Id = 1, Name = "Annie" });
                Assert.Same(ann, attached);
                Assert.Equal("Annie", ann.Name);

                // A new instance is returned as is and holds a negative identifier until SaveAll
                // stores it.
                var fresh = new Person { Name = "Dan" };
                Assert.Same(fresh, session.Attach(fresh));
                Assert.True(fresh.Id < 0);
                session.SaveAll();
            }
            Assert.Equal("Annie", _Database.Scalar("SELECT Name FROM Person WHERE Id = 1"));
            Assert.Equal(1L, _Database.Scalar("SELECT COUNT(*) FROM Person WHERE Name = 'Dan'"));
        }

        [Fact]
        public void StorageErrorBecomesTheExceptionOfTheMatchingCase()
        {
            var repository = RepositoryTests.PersonRepository();
            // Cases are matched against the storage error message, the first by substring and the
            // second by regular expression, where the backslash escapes the dot. A match is
            // rethrown as the case's exception type with the case's message.
            var transformer = new MatchErrorTransformerConfiguration<Person>();
            transformer.MatchCases.Add(new MatchCase(typeof(ArgumentException), "no such table", MessageMatchType.MessageContainsPattern, "Unexpected."));
            transformer.MatchCases.Add(new MatchCase(typeof(InvalidOperationException), "UNIQUE constraint failed: Person\\.Name", MessageMatchType.MessageMatchRegexPattern, "Name is taken."));
            repository.ErrorTransformer = transformer;
            using (var session = Session(repository))
            {
                // A second Ann breaks the unique Name constraint, so the message matches the
                // second case.
                var twin = new Person { Name = "Ann" };
                session.Add(twin);
                var error = Assert.Throws<InvalidOperationException>(() => session.Save(twin));
                Assert.Equal("Name is taken.", error.Message);

                // A null Name raises an error that matches neither case, and it surfaces as
                // PersistingRuntimeException.
                twin.Name = null;
                Assert.Throws<PersistingRuntimeException>(() => session.Save(twin));
            }
        }

        [Fact]
        public void CallbacksRunAtEachStageAndFalseCancelsTheStage()
        {
            var stages = new List<string>();
            var repository = RepositoryTests.PersonRepository();
            // The veto callback comes first and returns false only for Vetoed at Inserting; the
            // recorder after it logs every stage it is reached for.
            var composite = new CompositeCallbackManagerConfiguration<Person>();
            composite.Callbacks.Add(new DelegateCallbackManagerConfiguration<Person>()
                .AddCallback((p, operation, provider) => p.Name != "Vetoed" || operation != PersistenceOperation.Inserting));
            composite.Callbacks.Add(new DelegateCallbackManagerConfiguration<Person>()
                .AddCallback((p, operation, provider) => { stages.Add(p.Name + ":" + operation); return true; }));
            repository.CallbackManager = composite;
            using (var session = Session(repository))
            {
                var cid = new Person { Name = "Cid" };
                session.Add(cid);
                session.Save(cid);
                var vetoed = new Person { Name = "Vetoed" };
                session.Add(vetoed);
                session.Save(vetoed);
                session.GetByIdentifier<Person, int>(1);
            }
            // Vetoed stops at Inserting: the recorder never sees Inserting, Inserted or Persisted,
            // yet Saved still follows. On load, the Name is empty at Loading and filled by Loaded.
            Assert.Equal(new[]
            {
                "Cid:Adding", "Cid:Saving", "Cid:Persisting", "Cid:Inserting", "Cid:Inserted", "Cid:Persisted", "Cid:Saved",
                "Vetoed:Adding", "Vetoed:Saving", "Vetoed:Persisting", "Vetoed:Saved",
                ":Loading", "Ann:Loaded"
            }, stages);
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Person WHERE Name = 'Vetoed'"));
        }

        [Fact]
        public void WriteCancelledByACallbackIsDoneByALaterSave()
        {
            // The callback captures this flag, so flipping it between saves switches the veto on
            // and off.
            var veto = true;
            var repository = RepositoryTests.PersonRepository();
            repository.CallbackManager = Component.CallbackManager.Delegate<Person>()
                .AddCallback((p, operation, provider) => !veto || (operation != PersistenceOperation.Inserting && operation != PersistenceOperation.Deleting));
            using (var session = Session(repository))
            {
                var cid = new Person { Name = "Cid" };
                session.Add(cid);
                // The first Save is vetoed at Inserting; the second, with the veto lifted, inserts
                // Cid, and the Id becomes positive.
                session.Save(cid);
                veto = false;
                session.Save(cid);
                Assert.True(cid.Id > 0);

                veto = true;
                // The delete is vetoed the same way and then done by the next Save.
                session.MarkAsDeleted(cid);
                session.Save(cid);
                veto = false;
                session.Save(cid);
            }
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Person WHERE Name = 'Cid'"));
            // The test expects a single 'insert' row in Audit, although Save was called twice
            // before the insert went through.
            Assert.Equal(1L, _Database.Scalar("SELECT COUNT(*) FROM Audit WHERE Action = 'insert'"));
        }

        [Fact]
        public void DeferredLoaderHandedInDecidesWhenInstancesLoad()
        {
            var loader = new QueueLoader();
            var repository = RepositoryTests.PersonRepository();
            repository.DeferredLoader = loader;
            using (var session = Session(repository))
            {
                // The load is queued, so Ann comes back with no Name and one pending action.
                var ann = session.GetByIdentifier<Person, int>(1);
                Assert.Null(ann.Name);
                Assert.Single(loader.Pending);

                // The test expects Audit to stay empty after this save.
                session.SaveAll();
                Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Audit"));

                // Running the queued action loads Ann's data into the same instance.
                loader.Pending[0]();
                Assert.Equal("Ann", ann.Name);
            }
            // A repository without the loader fills in Name straight away.
            using (var session = Session(RepositoryTests.PersonRepository()))
                Assert.Equal("Ann", session.GetByIdentifier<Person, int>(1).Name);
        }
    }
}
