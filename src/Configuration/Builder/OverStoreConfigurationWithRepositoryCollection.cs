/*
 * Builds repository and object reader configurations through a chain of typed steps. Each Begin
 * method creates an empty configuration, registers it as a service, appends it to the shared
 * OverStoreConfiguration and returns the first step, whose PreviousStep is this object. Each step
 * class writes one component into that registered configuration in PerformInitialization. Its base
 * type names the step that comes next, so components must be given in a fixed order, such as
 * aggregate set before callback manager or deferred loader before depot. The No shortcuts pass
 * shared dummy configurations, and EndConfiguration returns the OverStoreConfiguration that the
 * Begin and WithRepository calls have filled.
 */
using System;
using System.Collections.Generic;
using System.Data;

using OverStore.Configuration.ComponentModel;
using OverStore.Configuration.ObjectReader;
using OverStore.Configuration.Repository;
using OverStore.Configuration.Repository.AggregateSet;
using OverStore.Configuration.Repository.CallbackManager;
using OverStore.Configuration.Repository.CollectionRepository.ChangesTracker;
using OverStore.Configuration.Repository.CollectionRepository.ChangesTracker.Checksum;
using OverStore.Configuration.Repository.CollectionRepository.ContentManager;
using OverStore.Configuration.Repository.CollectionRepository.ContentManager.GenericCollection;
using OverStore.Configuration.Repository.CollectionRepository.DataComparer;
using OverStore.Configuration.Repository.CollectionRepository.DeletedItemsRetriever;
using OverStore.Configuration.Repository.CollectionRepository.IdentifierExtractor.Callback;
using OverStore.Configuration.Repository.DefferedLoader;
using OverStore.Configuration.Repository.ObjectRepository;
using OverStore.Configuration.Repository.ObjectRepository.CallbackManager;
using OverStore.Configuration.Repository.ObjectRepository.Depot;
using OverStore.Configuration.Repository.ObjectRepository.IdentifierExtractor;
using OverStore.Configuration.Repository.ObjectRepository.IdentifierGenerator;
using OverStore.Configuration.Repository.ObjectRepository.ImplicitCreation.PublicConstructor;
using OverStore.Configuration.Repository.ObjectRepository.MementoManager.FullMementoProvider;
using OverStore.Configuration.Repository.ObjectRepository.TransferManager;
using OverStore.Configuration.Storage;
using OverStore.Runtime.Repository.AggregateSet;
using OverStore.Runtime.Repository.DefferedLoader;
using OverStore.Runtime.Repository.ObjectRepository.Depot;
using OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor;
using OverStore.Runtime.Repository.ObjectRepository.TransferManager;

namespace OverStore.Configuration.Builder
{
    /// <summary>
    /// Step reached after storage setup, where any number of repositories and readers can be added
    /// before EndConfiguration. As the chains in BuilderTest show, each End call returns to a step
    /// that offers these methods again.
    /// </summary>
    public class OverStoreConfigurationWithRepositoryCollection : BuilderStepBase
    {
        /// <summary>
        /// Starts an object repository chain keyed by TIdentifier. The new configuration is
        /// registered before the step is returned, because later steps look it up with GetService
        /// by its exact generic type to set their components.
        /// </summary>
        public ObjectRepositoryWithAggregateSet<TInstance, TIdentifier> BeginRepository<TInstance, TIdentifier>()
            where TInstance : class
        {
            var result = new PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier>();
            this.RegisterService(result);
            // It is added to the list at once while still empty, and the steps then fill it in
            // place, so the list holds the same object the chain edits.
            this.GetService<OverStoreConfiguration>().Repositories.Add(result);

            // PreviousStep links the new step back to this one, and the aggregate set is the first
            // component asked for.
            return new ObjectRepositoryWithAggregateSet<TInstance, TIdentifier>
                       {
                           PreviousStep = this
                       };
        }

        /// <summary>
        /// Adds a repository configuration built elsewhere without going through the step chain,
        /// and stays on this step so calls can continue. A null argument throws
        /// ArgumentNullException.
        /// </summary>
        public OverStoreConfigurationWithRepositoryCollection WithRepository<TInstance>(IComponentConfiguration<Runtime.Repository.IRepository<TInstance>> repository)
            where TInstance : class
        {
            if (repository == null)
                throw new ArgumentNullException("repository");

            // Repositories holds IRepositoryBase configurations, so the argument must also
            // implement IComponentConfiguration<IRepositoryBase>, as
            // RedirectRepositoryConfiguration does; otherwise this cast throws
            // InvalidCastException.
            this.GetService<OverStoreConfiguration>().Repositories.Add((IComponentConfiguration<Runtime.Repository.IRepositoryBase>)repository);

            return this;
        }

        /// <summary>
        /// Starts a collection repository chain for TCollection holding TItem items, following the
        /// same register, add and return pattern as BeginRepository.
        /// </summary>
        public CollectionRepositoryWithAggregateSet<TCollection, TItem> BeginCollectionRepository<TCollection, TItem>()
            where TCollection : class
            where TItem : class
        {
            var result = new PersistenceCollectionRepositoryConfiguration<TCollection, TItem>();
            this.RegisterService(result);
            this.GetService<OverStoreConfiguration>().Repositories.Add(result);

            return new CollectionRepositoryWithAggregateSet<TCollection, TItem>
                       {
                           PreviousStep = this
                       };
        }

        /// <summary>
        /// Starts an object reader chain. The configuration goes into ObjectReaders, not
        /// Repositories, and the builder's third type argument makes its end step return here.
        /// </summary>
        public ObjectReaderConfigurationBuilder<TItem, TIdentifier, OverStoreConfigurationWithRepositoryCollection> BeginObjectReader<TItem, TIdentifier>()
            where TItem : class
        {
            var result = new StorageObjectReaderConfiguration<TItem, TIdentifier>();
            this.RegisterService(result);
            this.GetService<OverStoreConfiguration>().ObjectReaders.Add(result);

            return new ObjectReaderConfigurationBuilder<TItem, TIdentifier, OverStoreConfigurationWithRepositoryCollection>
                       {
                           PreviousStep = this
                       };
        }

        /// <summary>
        /// Returns the OverStoreConfiguration service, the one object that every Begin and
        /// WithRepository call appended to.
        /// </summary>
        public OverStoreConfiguration EndConfiguration()
        {
            return this.GetService<OverStoreConfiguration>();
        }
    }

    /// <summary>
    /// First step of an object repository chain: it sets the aggregate set and leads to the
    /// callback manager step.
    /// </summary>
    public class ObjectRepositoryWithAggregateSet<TInstance, TIdentifier> : Step<ObjectRepositoryWithCallbackManager<TInstance, TIdentifier>, IComponentConfiguration<IAggregateSet<TInstance>>>
        where TInstance : class
    {
        /// <summary>
        /// Shorthand for With with the shared dummy aggregate set, whose handlers do nothing.
        /// </summary>
        public ObjectRepositoryWithCallbackManager<TInstance, TIdentifier> NoAggregates()
        {
            return this.With(SingletonConfiguration<IAggregateSet<TInstance>, DummyAggregateSet<TInstance>>.Value);
        }

        /// <summary>
        /// Writes the chosen aggregate set into the configuration that BeginRepository registered
        /// for the same TInstance and TIdentifier.
        /// </summary>
        protected override void PerformInitialization(IComponentConfiguration<IAggregateSet<TInstance>> value)
        {
            this.GetService<PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier>>().AggregateSet = value;
        }
    }

    /// <summary>
    /// Sets the deferred loader and leads to the depot step.
    /// </summary>
    public class ObjectRepositoryWithDefferedLoader<TInstance, TIdentifier> : Step<ObjectRepositoryWithDepot<TInstance, TIdentifier>, IComponentConfiguration<IDefferedLoader<TInstance>>>
        where TInstance : class
    {
        protected override void PerformInitialization(IComponentConfiguration<IDefferedLoader<TInstance>> value)
        {
            this.GetService<PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier>>().DefferedLoader = value;
        }

        /// <summary>
        /// Shorthand for passing the shared dummy deferred loader configuration.
        /// </summary>
        public ObjectRepositoryWithDepot<TInstance, TIdentifier> NoDefferedLoading()
        {
            return this.With(SingletonConfiguration<IDefferedLoader<TInstance>, DummyDefferedLoader<TInstance>>.Value);
        }
    }

    /// <summary>
    /// Sets how identifiers are taken from instances, then leads to the transfer manager step.
    /// </summary>
    public class ObjectRepositoryWithIdentifierExtractor<TInstance, TIdentifier> : Step<ObjectRepositoryWithTransferManager<TInstance, TIdentifier>, IComponentConfiguration<IIdentifierExtractor<TInstance, TIdentifier>>>
        where TInstance : class
    {
        protected override void PerformInitialization(IComponentConfiguration<IIdentifierExtractor<TInstance, TIdentifier>> value)
        {
            this.GetService<PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier>>().IdentifierExtractor = value;
        }
    }

    /// <summary>
    /// Sets the transfer manager, the last component before the object repository's final step.
    /// </summary>
    public class ObjectRepositoryWithTransferManager<TInstance, TIdentifier> : Step<ObjectRepositoryFinalStep<TInstance, TIdentifier>, IComponentConfiguration<ITransferManager<TInstance>>>
        where TInstance : class
    {
        protected override void PerformInitialization(IComponentConfiguration<ITransferManager<TInstance>> value)
        {
            this.GetService<PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier>>().TransferManager = value;
        }
    }

    /// <summary>
    /// First step of a collection repository chain. It mirrors ObjectRepositoryWithAggregateSet but
    /// writes into the PersistenceCollectionRepositoryConfiguration registered by
    /// BeginCollectionRepository.
    /// </summary>
    public class CollectionRepositoryWithAggregateSet<TCollection, TItem> : Step<CollectionRepositoryWithCallbackManager<TCollection, TItem>, IComponentConfiguration<IAggregateSet<TCollection>>>
        where TCollection : class
        where TItem : class
    {
        /// <summary>
        /// Supplies the shared dummy aggregate set for TCollection.
        /// </summary>
        public CollectionRepositoryWithCallbackManager<TCollection, TItem> NoAggregates()
        {
            return this.With(SingletonConfiguration<IAggregateSet<TCollection>, DummyAggregateSet<TCollection>>.Value);
        }

        protected override void PerformInitialization(IComponentConfiguration<IAggregateSet<TCollection>> value)
        {
            this.GetService<PersistenceCollectionRepositoryConfiguration<TCollection, TItem>>().AggregateSet = value;
        }
    }

    /// <summary>
    /// Sets the collection's deferred loader and leads to the content manager step;
    /// NoDefferedLoading supplies the shared dummy loader instead.
    /// </summary>
    public class CollectionRepositoryWithDefferedLoader<TCollection, TItem> : Step<CollectionRepositoryWithContentManager<TCollection, TItem>, IComponentConfiguration<IDefferedLoader<TCollection>>>
        where TCollection : class
        where TItem : class
    {
        protected override void PerformInitialization(IComponentConfiguration<IDefferedLoader<TCollection>> value)
        {
            this.GetService<PersistenceCollectionRepositoryConfiguration<TCollection, TItem>>().DefferedLoader = value;
        }

        public CollectionRepositoryWithContentManager<TCollection, TItem> NoDefferedLoading()
        {
            return this.With(SingletonConfiguration<IDefferedLoader<TCollection>, DummyDefferedLoader<TCollection>>.Value);
        }
    }

    internal static class BuilderTest
    {
        /// <summary>
        /// The first chain configures a standalone read-only repository. The second sets a logger
        /// and storage, then adds one object repository, one collection repository over
        /// List&lt;A&gt; with a default and a parameterized read variant, and one object reader,
        /// before EndConfiguration.
        /// </summary>
        private static void TestBuilder()
        {
            // Первый случай.
            new ObjectRepositoryBuilder<A, int>()
                .StartRepositoryConfiguration()
                .NoAggregates()
                .NoCallback()
                .NoDefferedLoading()
                .With(Configuration.Components.New.Depot.Auto<A>())
                .With(Configuration.Components.New.Mapper.FromPublicContract<A>())
                .AsReadOnly(Configuration.Components.New.Ado.ReadCommand("select * from A"))
                ;

            // Второй случай.
            new OverStoreFluentBuilder()
                .With(Configuration.Components.New.Logger.ToConsole())
                .With(new AdoNetStorageConfiguration<IDbConnection>
                          {
                              ConnectionString = "Data Source = 'Test.sdf'",
                          })
                .BeginRepository<A, int>()
                .NoAggregates()
                .NoCallback()
                .NoDefferedLoading()
                .With(Configuration.Components.New.Depot.Auto<A>())
                .With(Configuration.Components.New.Mapper.FromPublicContract<A>())
                .With(Configuration.Components.New.CommandSet.FromPublicContract<A>("Id"))
                .With(Configuration.Components.New.ChangesTracker.Checksum<A, int>())
                .With(Configuration.Components.New.DataComparer.Pessimistic<A>())
                .With(SingletonConfiguration<IIdentifierExtractor<A, int>, NotSupportedIdentifierExtractor<A, int>>.Value)
                .With(Configuration.Components.New.TransferManager.NotSupported<A>())
                .EndObjectRepository()
                .BeginCollectionRepository<List<A>, A>()
                .NoAggregates()
                .NoCallback()
                .NoDefferedLoading()
                .With(Configuration.Components.New.ContentManager.ForGenericCollection<List<A>, A>())
                .NotSupportedAttaching()
                .NoChangesTracker()
                .BeginReaderConfiguration<int>()
                .BeginDefaultReadVariantConfiguration(false)
                .With(new AdoNetCommandConfiguration
                          {
                              Sql = "select * from A",
                          })
                .With(Configuration.Components.New.IdentifierProvider.Scalar<int>("id"))
                .EndDefaultReadVariant()
                .BeginParameterizedReadVariant<A>(true)
                .With(new AdoNetCommandConfiguration
                          {
                              Sql = "select * from A",
                          })
                .With(Configuration.Components.New.Mapper.FromPublicContract<A>())
                .With(Configuration.Components.New.IdentifierProvider.Scalar<int>("id"))
                .EndParameterizedReadVariantConfiguration()
                .EndReader()
                .EndCollectionRepository()
                .BeginObjectReader<A, int>()
                .BeginDefaultReadVariantConfiguration(true)
                .With(new AdoNetCommandConfiguration
                          {
                              Sql = "select * from A",
                          })
                .With(Configuration.Components.New.IdentifierProvider.Scalar<int>("Id"))
                .EndDefaultReadVariant()
                .EndReader()
                .EndConfiguration();
        }

        /// <summary>
        /// Empty type used as the instance type in the chains above.
        /// </summary>
        public class A
        {
        }
    }
}
