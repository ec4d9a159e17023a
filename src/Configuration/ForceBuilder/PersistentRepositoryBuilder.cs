/*
 * Builds a PersistentRepositoryConfiguration step by step, with each step type exposing only the
 * calls allowed next. The order is fixed: depot, then callback manager, then aggregate set, then
 * deferred loader, then a persister builder. Every step shares one configuration object through
 * its Repository property, and each step's constructor writes its own part into it. Each No...
 * method is the matching With... call given the shared dummy configuration, and each step keeps
 * the step before it in PreviousStep.
 */
using System;
using OverStore.Configuration.Repository;
using OverStore.Configuration.Repository.AggregateSet;
using OverStore.Configuration.Repository.CallbackManager;
using OverStore.Configuration.Repository.Depot;
using OverStore.Configuration.Repository.DefferedLoader;

namespace OverStore.Configuration.ForceBuilder
{
    /// <summary>
    ///     The persistent repository configuration builder with step-by-step builder pattern.
    /// </summary>
    public class PersistentRepositoryBuilder<TInstance, TIdentifier>
        where TInstance : class
    {
        internal ObjectRepositoryAccumulator PreviousStep { get; private set; }

        internal OverStoreConfiguration Configuration { get; private set; }

        internal PersistentRepositoryConfiguration<TInstance, TIdentifier> Repository { get; private set; }

        /// <summary>
        /// Adds the new, empty repository configuration to Configuration.Repositories at once, so
        /// it is already registered even if the chain is never finished.
        /// </summary>
        internal PersistentRepositoryBuilder(ObjectRepositoryAccumulator previousStep)
        {
            if (previousStep == null) throw new ArgumentNullException("previousStep");

            PreviousStep = previousStep;
            Configuration = previousStep.Configuration;

            Repository = new PersistentRepositoryConfiguration<TInstance, TIdentifier>();
            Configuration.Repositories.Add(Repository);
        }

        /// <summary>
        /// The depot is stored as given, without a null check. A null depot is only reported later,
        /// when PersistentRepositoryConfiguration creates the repository or validates.
        /// </summary>
        public PersistentRepositoryWithDepot<TInstance,TIdentifier> WithDepot(IDepotConfiguration<TInstance,TIdentifier> depot)
        {
            return new PersistentRepositoryWithDepot<TInstance,TIdentifier>(this,depot);
        }
    }

    /// <summary>
    /// Second step. Its constructor assigns the depot, and from here the callback manager must be
    /// chosen.
    /// </summary>
    public class PersistentRepositoryWithDepot<TInstance,TIdentifier>
        where TInstance:class
    {
        internal PersistentRepositoryBuilder<TInstance,TIdentifier> PreviousStep { get; private set; }

        internal PersistentRepositoryConfiguration<TInstance,TIdentifier> Repository { get; private set; }

        /// <summary>
        /// Takes the repository from the builder instead of creating one, so all later steps write
        /// into the single instance registered by the first step.
        /// </summary>
        internal PersistentRepositoryWithDepot(PersistentRepositoryBuilder<TInstance,TIdentifier> previousStep, IDepotConfiguration<TInstance,TIdentifier> depot )
        {
            if (previousStep == null) throw new ArgumentNullException("previousStep");

            PreviousStep = previousStep;
            Repository = PreviousStep.Repository;            
            Repository.Depot = depot;
        }

        public PersistentRepositoryWithCallbackManager<TInstance,TIdentifier> WithCallbackManager(ICallbackManagerConfiguration<TInstance> callbackManager)
        {
            if (callbackManager == null) throw new ArgumentNullException("callbackManager");

            return new PersistentRepositoryWithCallbackManager<TInstance,TIdentifier>(this,callbackManager);
        }

        /// <summary>
        /// Same as WithCallbackManager given the shared DummyCallbackManagerConfiguration value,
        /// which is also the repository's default.
        /// </summary>
        public PersistentRepositoryWithCallbackManager<TInstance,TIdentifier> NoCallback()
        {
            return WithCallbackManager( DummyCallbackManagerConfiguration<TInstance>.Value );
        }
    }

    public class PersistentRepositoryWithCallbackManager<TInstance,TIdentifier>
        where TInstance:class
    {
        internal PersistentRepositoryWithDepot<TInstance,TIdentifier> PreviousStep { get; private set; }

        internal PersistentRepositoryConfiguration<TInstance, TIdentifier> Repository { get; private set; }

        /// <summary>
        /// Overwrites whatever callback manager the repository held, including the dummy set by its
        /// constructor.
        /// </summary>
        internal PersistentRepositoryWithCallbackManager(
            PersistentRepositoryWithDepot<TInstance,TIdentifier> previousStep, 
            ICallbackManagerConfiguration<TInstance> callbackManager )
        {
            if (previousStep == null) throw new ArgumentNullException("previousStep");
            if (callbackManager == null) throw new ArgumentNullException("callbackManager");

            PreviousStep = previousStep;
            Repository = previousStep.Repository;
            Repository.CallbackManager = callbackManager;
        }

        public PersistentRepositoryWithAggregateSet<TInstance,TIdentifier> WithAggregateSet(IAggregateSetConfiguration<TInstance> aggregateSet)
        {
            if (aggregateSet == null) throw new ArgumentNullException("aggregateSet");

            return new PersistentRepositoryWithAggregateSet<TInstance, TIdentifier>(this, aggregateSet);
        }

        /// <summary>
        /// Same as passing DummyAggregateSetConfiguration&lt;TInstance&gt;.Value, the value the
        /// repository already starts with.
        /// </summary>
        public PersistentRepositoryWithAggregateSet<TInstance, TIdentifier> NoAggregates()
        {
            return WithAggregateSet( DummyAggregateSetConfiguration<TInstance>.Value );
        }
    }

    /// <summary>
    /// Fourth step. From here only the deferred loader is left to choose before the persister.
    /// </summary>
    public class PersistentRepositoryWithAggregateSet<TInstance,TIdentifier>
        where TInstance:class
    {
        internal PersistentRepositoryWithCallbackManager<TInstance, TIdentifier> PreviousStep { get; private set; }

        internal PersistentRepositoryConfiguration<TInstance,TIdentifier> Repository { get; private set; }

        internal PersistentRepositoryWithAggregateSet(
            PersistentRepositoryWithCallbackManager<TInstance,TIdentifier> previousStep,
            IAggregateSetConfiguration<TInstance> aggregateSet)
        {
            if (previousStep == null) throw new ArgumentNullException("previousStep");
            if (aggregateSet == null) throw new ArgumentNullException("aggregateSet");

            PreviousStep = previousStep;
            Repository = previousStep.Repository;
            Repository.AggregateSet = aggregateSet;
        }

        public PersistentRepositoryWithDefferedLoader<TInstance, TIdentifier> WithDefferedLoader(IDefferedLoaderConfiguration<TInstance> defferedLoader)
        {
            if (defferedLoader == null) throw new ArgumentNullException("defferedLoader");

            return new PersistentRepositoryWithDefferedLoader<TInstance,TIdentifier>(this, defferedLoader );
        }

        /// <summary>
        /// Same as passing DummyDefferedLoaderConfiguration&lt;TInstance&gt;.Value to
        /// WithDefferedLoader.
        /// </summary>
        public PersistentRepositoryWithDefferedLoader<TInstance, TIdentifier> NoDefferedLoading()
        {
            return WithDefferedLoader( DummyDefferedLoaderConfiguration<TInstance>.Value );
        }
    }

    /// <summary>
    /// Last step. Every part except the persister has been assigned, and the next call chooses
    /// between an instance persister and a collection persister.
    /// </summary>
    public class PersistentRepositoryWithDefferedLoader<TInstance,TIdentifier>
        where TInstance:class
    {
        internal PersistentRepositoryWithAggregateSet<TInstance,TIdentifier> PreviousStep { get; private set; }

        internal PersistentRepositoryConfiguration<TInstance,TIdentifier> Repository { get; private set; }

        internal PersistentRepositoryWithDefferedLoader(
            PersistentRepositoryWithAggregateSet<TInstance,TIdentifier> previousSet, 
            IDefferedLoaderConfiguration<TInstance> defferedLoader )
        {
            if (previousSet == null) throw new ArgumentNullException("previousSet");
            if (defferedLoader == null) throw new ArgumentNullException("defferedLoader");

            PreviousStep = previousSet;
            Repository = previousSet.Repository;
            Repository.DefferedLoader = defferedLoader;
        }

        public InstancePersisterBuilder<TInstance,TIdentifier> InstancePersister()
        {
            return new InstancePersisterBuilder<TInstance,TIdentifier>(this);
        }

        /// <summary>
        /// The item type TItem is given at this call, while TInstance and TIdentifier come from the
        /// chain.
        /// </summary>
        public CollectionPersisterBuilder<TInstance,TItem,TIdentifier> CollectionPersister<TItem>()
            where TItem : class
        {
            return new CollectionPersisterBuilder<TInstance,TItem,TIdentifier>(this);
        }
    }
}
