using System;

namespace OverStore.Configuration.DefaultBuilder
{
    ///<summary>
    /// Provides a set of extension methods for <c>PersistentRepositoryConfiguration{TInstance, TIdentifier}</c>.
    ///</summary>
    /// <seealso cref="PersistentRepositoryConfiguration{TInstance, TIdentifier}" />
    public static class OverStoreRepositoryExtension
    {
        ///<summary>
        /// Sets the persistence mechanism (<c>Persister</c>) for the repository.
        ///</summary>
        ///<typeparam name="TInstance">The identifiable repository-stored upper bound type.</typeparam>
        ///<typeparam name="TIdentifier">The identifier type.</typeparam>
        ///<param name="repository">The repository to apply to.</param>
        ///<param name="persister">The persister to set to the repository.</param>
        ///<returns>The repository instance.</returns>
        public static PersistentRepositoryConfiguration<TInstance, TIdentifier> WithPersister<TInstance, TIdentifier>(this PersistentRepositoryConfiguration<TInstance, TIdentifier> repository, Repository.Persister.IPersisterConfiguration<TInstance> persister) where TInstance : class
        {
            // All setters here return the same repository object they were given, so calls can be
            // chained and the last call for a property wins.
            if (repository == null) throw new ArgumentNullException("repository");
            if (persister == null) throw new ArgumentNullException("persister");
            // Replaces any persister set earlier; nothing merges the old and new configurations.
            repository.Persister = persister;
            return repository;
        }

        ///<summary>
        /// Sets the depot to the repository.
        ///</summary>
        ///<typeparam name="TInstance">The identifiable repository-stored upper bound type.</typeparam>
        ///<typeparam name="TIdentifier">The identifier type.</typeparam>
        ///<param name="repository">The repository to apply to.</param>
        ///<param name="depot">The depot to set to the repository.</param>
        ///<returns>The repository instance.</returns>
        public static PersistentRepositoryConfiguration<TInstance, TIdentifier> WithDepot<TInstance, TIdentifier>(this PersistentRepositoryConfiguration<TInstance, TIdentifier> repository, Repository.Depot.IDepotConfiguration<TInstance, TIdentifier> depot) where TInstance : class
        {
            if (repository == null) throw new ArgumentNullException("repository");
            if (depot == null) throw new ArgumentNullException("depot");
            // Replaces any depot set earlier, including one set by WithDummyDepot.
            repository.Depot = depot;
            return repository;
        }

        /// <summary>
        /// Sets the dummy depot to the repository.
        /// </summary>
        /// <remarks>
        /// 	<para>Dummy depot is a depot which allows no objects instantiation so that it is usable only for the <c>Collection</c>, <c>Dictionary</c> repository configurations.</para>
        /// </remarks>
        /// <typeparam name="TInstance">The identifiable repository-stored upper bound type.</typeparam>
        /// <param name="repository">The repository to apply to.</param>
        /// <returns>The repository instance.</returns>
        public static PersistentRepositoryConfiguration<TInstance, int> WithDummyDepot<TInstance>(this PersistentRepositoryConfiguration<TInstance, int> repository) where TInstance : class
        {
            // Only repositories keyed by int can take this depot, because the shared depot
            // instance is typed with an int identifier.
            if (repository == null) throw new ArgumentNullException("repository");
            // Every repository of the same TInstance receives the same shared depot instance
            // rather than a new one.
            repository.Depot = DummyDepotConfiguration<TInstance>.Value;
            return repository;
        }

        ///<summary>
        /// Sets the aggregates to the repository.
        ///</summary>
        ///<typeparam name="TInstance">The identifiable repository-stored upper bound type.</typeparam>
        ///<typeparam name="TIdentifier">The identifier type.</typeparam>
        ///<param name="repository">The repository to apply to.</param>
        ///<param name="aggregateSet">The aggregate set to set to the repository.</param>
        ///<returns>The repository instance.</returns>
        public static PersistentRepositoryConfiguration<TInstance, TIdentifier> WithAggregates<TInstance, TIdentifier>(this PersistentRepositoryConfiguration<TInstance, TIdentifier> repository, Repository.AggregateSet.IAggregateSetConfiguration<TInstance> aggregateSet) where TInstance : class
        {
            if (repository == null) throw new ArgumentNullException("repository");
            if (aggregateSet == null) throw new ArgumentNullException("aggregateSet");
            // Replaces any aggregate set set earlier.
            repository.AggregateSet = aggregateSet;
            return repository;
        }

        ///<summary>
        /// Sets the callback manager to the repository.
        ///</summary>
        ///<typeparam name="TInstance">The identifiable repository-stored upper bound type.</typeparam>
        ///<typeparam name="TIdentifier">The identifier type.</typeparam>
        ///<param name="repository">The repository to apply to.</param>
        ///<param name="callback">The callback manager to set to the repository.</param>
        ///<returns>The repository instance.</returns>
        public static PersistentRepositoryConfiguration<TInstance, TIdentifier> WithCallback<TInstance, TIdentifier>(this PersistentRepositoryConfiguration<TInstance, TIdentifier> repository, Repository.CallbackManager.ICallbackManagerConfiguration<TInstance> callback) where TInstance : class
        {
            if (repository == null) throw new ArgumentNullException("repository");
            if (callback == null) throw new ArgumentNullException("callback");
            // Replaces any callback manager set earlier.
            repository.CallbackManager = callback;
            return repository;
        }

        ///<summary>
        /// Sets the deffered loader manager to the repository.
        ///</summary>
        ///<typeparam name="TInstance">The identifiable repository-stored upper bound type.</typeparam>
        ///<typeparam name="TIdentifier">The identifier type.</typeparam>
        ///<param name="repository">The repository to apply to.</param>
        ///<param name="defferedLoader">The deffered loader to set to the repository.</param>
        ///<returns>The repository instance.</returns>
        public static PersistentRepositoryConfiguration<TInstance, TIdentifier> WithDefferedLoader<TInstance, TIdentifier>(this PersistentRepositoryConfiguration<TInstance, TIdentifier> repository, Repository.DefferedLoader.IDefferedLoaderConfiguration<TInstance> defferedLoader) where TInstance : class
        {
            if (repository == null) throw new ArgumentNullException("repository");
            if (defferedLoader == null) throw new ArgumentNullException("defferedLoader");
            // Replaces any deferred loader set earlier.
            repository.DefferedLoader = defferedLoader;
            return repository;
        }
    }
}
