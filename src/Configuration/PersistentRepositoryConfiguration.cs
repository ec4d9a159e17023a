/*
 * Holds the five part configurations of a persistent repository and turns them into a
 * PersistentRepository for one context. The aggregate set, callback manager and deferred loader
 * start as shared dummy configurations. The depot and persister have no default and must be
 * assigned. CreateObjectRepository checks every part before building any runtime service, while
 * Validate reports all missing parts at once and then validates each part.
 */
using System;
using OverStore.Configuration.Repository;
using OverStore.Configuration.Repository.AggregateSet;
using OverStore.Configuration.Repository.CallbackManager;
using OverStore.Configuration.Repository.Depot;
using OverStore.Configuration.Repository.DefferedLoader;
using OverStore.Configuration.Repository.Persister;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Repository.Callback;
using OverStore.Runtime.Repository.Persister;
using OverStore.Runtime.Repository.LazyLoad;

namespace OverStore.Configuration
{
    public sealed class PersistentRepositoryConfiguration<TInstance, TIdentifier> : IRepositoryConfiguration<TInstance>, IRepositoryConfigurationBase, ISupportValidation
        where TInstance : class
    {
        public PersistentRepositoryConfiguration()
        {
            AggregateSet = DummyAggregateSetConfiguration<TInstance>.Value;
            CallbackManager = DummyCallbackManagerConfiguration<TInstance>.Value;
            DefferedLoader = DummyDefferedLoaderConfiguration<TInstance>.Value;
        }

        /// <summary>
        /// These explicit interface members expose the instance type and a non-generic way to build
        /// the repository, for code that holds only an IRepositoryConfigurationBase.
        /// </summary>
        Type IRepositoryConfigurationBase.Type
        {
            get { return typeof(TInstance); }
        }

        IRepositoryBase IRepositoryConfigurationBase.CreateRepository(IOverStoreContext currentContext)
        {
            return CreateObjectRepository(currentContext);
        }

        /// <summary>
        /// All five parts are checked for null before any of them creates its service, so a missing
        /// part throws ConfigurationException without anything being built.
        /// </summary>
        public IRepository<TInstance> CreateObjectRepository(IOverStoreContext currentContext)
        {
            if (currentContext == null) throw new ArgumentNullException("currentContext");

            if (AggregateSet == null) throw new ConfigurationException("Aggregate set is missing.", this);
            if (CallbackManager == null) throw new ConfigurationException("Callback Manager is missing.", this);
            if (Depot == null) throw new ConfigurationException("Depot is missing.", this);
            if (Persister == null) throw new ConfigurationException("Persister is missing.", this);
            if (DefferedLoader == null) throw new ConfigurationException("Deffered Loader is missing.", this);

            // C# evaluates arguments left to right, so services are created in the order
            // persister, aggregate set, callback manager, depot, deferred loader. If one throws,
            // the ones before it have already been created for this context.
            return new PersistentRepository<TInstance, TIdentifier>(
                currentContext.PersistentServiceProvider,
                Persister.CreatePersister(currentContext),
                AggregateSet.CreateAggregateSet(currentContext),
                CallbackManager.CreateObjectCallbackManager(currentContext),
                Depot.CreateObjectDepot(currentContext),
                DefferedLoader.CreateDefferedLoader(currentContext));
        }

        public IAggregateSetConfiguration<TInstance> AggregateSet { get; set; }

        public ICallbackManagerConfiguration<TInstance> CallbackManager { get; set; }

        public IDepotConfiguration<TInstance, TIdentifier> Depot { get; set; }

        public IPersisterConfiguration<TInstance> Persister { get; set; }

        public IDefferedLoaderConfiguration<TInstance> DefferedLoader { get; set; }

        /// <summary>
        /// Explicit implementation, so it is reached only through an ISupportValidation reference.
        /// Nested validation runs in the same order as the null checks.
        /// </summary>
        ValidationResult ISupportValidation.Validate()
        {
            return new ValidationResult(this)
                .AddError(AggregateSet == null, "Aggregate set is null")
                .AddError(CallbackManager == null, "Callback manager is null")
                .AddError(Depot == null, "Depot is null")
                .AddError(DefferedLoader == null, "Deffered loader is null" )
                .AddError(Persister == null, "Persister is null")
                .ValidateToNestedResult(AggregateSet)
                .ValidateToNestedResult(CallbackManager)
                .ValidateToNestedResult(Depot)
                .ValidateToNestedResult(DefferedLoader)
                .ValidateToNestedResult(Persister);
        }
    }
}
