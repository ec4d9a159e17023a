/*
 * Routes persistence calls by item type to registered repositories. Initialize files each
 * repository under its Type, and every generic method then looks up the repository for its
 * TInstance, viewing it as IEntityRegistry when an identifier type is involved. An unregistered
 * type throws TypePersistenceNotSupportedException, and a mismatched identifier type throws
 * IdentifierTypeIsInvalidException. Collection calls other than MarkCollectionAsDirty go through a
 * GenericCollectionPersister made once per item type and given this provider and the shared scope
 * manager. SaveCollection and SaveAll wrap their work in one operation scope, and until Initialize
 * runs every lookup fails.
 */
namespace OverStore.Runtime.PersistenceServiceProvider
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using OverStore.Exceptions;
    using OverStore.Runtime.CollectionPersisting;
    using OverStore.Runtime.ObjectRepository;
    using OverStore.Runtime.Storage;
    using OverStore.Scoping.Manager;

    /// <summary>
    /// Hands every operation to the repository registered for the instance type, and collection
    /// operations to a collection persister per type.
    /// </summary>
    public sealed class DefaultPersistenceServiceProvider : IPersistenceServiceProvider
    {
        private readonly OperationScopeManager _ScopeManager;
        /// <summary>
        /// Keyed by each repository's Type; lookups use the exact typeof(TInstance), so a
        /// repository filed under a base type is not found for calls made with a derived type
        /// argument.
        /// </summary>
        private readonly Dictionary<Type, IRepositoryBase> _Repositories = new Dictionary<Type, IRepositoryBase>();
        /// <summary>
        /// Values are collection persisters with differing type arguments, so they are stored as
        /// object and cast back on each call.
        /// </summary>
        private readonly Dictionary<Type, object> _CollectionPersisters = new Dictionary<Type, object>();

        public DefaultPersistenceServiceProvider(OperationScopeManager scopeManager)
        {
            if (ReferenceEquals(scopeManager, null))
                throw new ArgumentNullException("scopeManager");
            _ScopeManager = scopeManager;
        }

        /// <summary>
        /// Registers the repositories by the type they persist; two repositories for one type are
        /// an error.
        /// </summary>
        public void Initialize(IEnumerable<IRepositoryBase> repositories)
        {
            if (repositories == null)
                throw new ArgumentNullException("repositories");
            // Dictionary.Add throws ArgumentException on a second repository with the same Type;
            // repositories enumerated before it stay registered, and calling Initialize again with
            // the same repositories throws the same way.
            foreach (var repository in repositories)
                _Repositories.Add(repository.Type, repository);
        }

        private IRepository<TInstance> Repository<TInstance>() where TInstance : class
        {
            IRepositoryBase repository;
            if (!_Repositories.TryGetValue(typeof(TInstance), out repository))
                throw new TypePersistenceNotSupportedException(typeof(TInstance));
            return (IRepository<TInstance>)repository;
        }

        private IEntityRegistry<TInstance, TIdentifier> Registry<TInstance, TIdentifier>() where TInstance : class
        {
            // The as cast yields null when the registered repository uses another identifier type.
            // For example, a repository implementing IEntityRegistry for Order with int
            // identifiers, asked through GetInstance with TIdentifier long, ends in
            // IdentifierTypeIsInvalidException rather than InvalidCastException.
            var registry = Repository<TInstance>() as IEntityRegistry<TInstance, TIdentifier>;
            if (registry == null)
                throw new IdentifierTypeIsInvalidException(typeof(TInstance), typeof(TIdentifier));
            return registry;
        }

        /// <summary>
        /// The persister changes the collection in place, so only collections it supports are
        /// accepted.
        /// </summary>
        private ICollectionPersister<TInstance> CollectionPersister<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            if (ReferenceEquals(collection, null))
                throw new ArgumentNullException("collection");
            // The result is discarded; the call only makes an unregistered type fail with
            // TypePersistenceNotSupportedException before a persister is created and cached for
            // it.
            Repository<TInstance>();

            object persister;
            // Persisters are created on first use per item type and reused by every later call for
            // that type.
            if (!_CollectionPersisters.TryGetValue(typeof(TInstance), out persister))
                _CollectionPersisters[typeof(TInstance)] = persister = new GenericCollectionPersister<TInstance>(_ScopeManager, this);

            var result = (ICollectionPersister<TInstance>)persister;
            // Checked on every call, because one cached persister serves all collection types that
            // hold the same item type.
            if (!result.SupportCollectionPersisting(collection))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Collection of type {0} cannot be persisted.", collection.GetType()), "collection");
            return result;
        }

        public TIdentifier GetIdentifier<TInstance, TIdentifier>(TInstance instance) where TInstance : class
        {
            return Registry<TInstance, TIdentifier>().GetIdentifier(instance);
        }

        public void PutNewIdentifier<TInstance, TIdentifier>(TInstance instance, TIdentifier newIdentifier) where TInstance : class
        {
            Registry<TInstance, TIdentifier>().PutNewIdentifier(instance, newIdentifier);
        }

        public TInstance GetInstance<TInstance, TIdentifier>(TIdentifier identifier) where TInstance : class
        {
            return Registry<TInstance, TIdentifier>().GetInstance(identifier);
        }

        public TInstance GetInstanceOrDefault<TInstance, TIdentifier>(TIdentifier identifier) where TInstance : class
        {
            return Registry<TInstance, TIdentifier>().GetInstanceOrDefault(identifier);
        }

        public TInstance GetInstance<TInstance, TIdentifier>(TIdentifier identifier, TypedRecord data) where TInstance : class
        {
            return Registry<TInstance, TIdentifier>().GetInstance(identifier, data);
        }

        public bool Reload<TInstance>(TInstance instance) where TInstance : class
        {
            return Repository<TInstance>().Reload(instance);
        }

        public void ReloadCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            CollectionPersister(collection).Reload(collection);
        }

        public void ReloadCollection<TInstance, TParameter>(IEnumerable<TInstance> collection, TParameter parameter)
            where TInstance : class
            where TParameter : class
        {
            CollectionPersister(collection).Reload(collection, parameter);
        }

        public void Save<TInstance>(TInstance instance) where TInstance : class
        {
            Repository<TInstance>().Save(instance);
        }

        /// <summary>
        /// The items are saved in one scope, so the collection is stored as a whole or not at all.
        /// </summary>
        public void SaveCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            var persister = CollectionPersister(collection);
            // If persister.Save throws, Complete is skipped. An outermost scope then exits as
            // Failing and PostFailing, while a scope nested inside an open one marks that
            // outermost scope failed so it cannot commit either.
            using (var scope = _ScopeManager.OpenScope())
            {
                persister.Save(collection);
                scope.Complete();
            }
        }

        public void MarkAsDeleted<TInstance>(TInstance instance) where TInstance : class
        {
            Repository<TInstance>().MarkAsDeleted(instance);
        }

        public void MarkCollectionAsDeleted<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            CollectionPersister(collection).MarkAsDeleted(collection);
        }

        public void MarkAsDirty<TInstance>(TInstance instance) where TInstance : class
        {
            Repository<TInstance>().MarkAsDirty(instance);
        }

        public void MarkCollectionAsDirty<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            if (ReferenceEquals(collection, null))
                throw new ArgumentNullException("collection");
            // Unlike the other collection methods, this skips the collection persister. An empty
            // collection succeeds even for an unregistered type; otherwise the first item throws
            // TypePersistenceNotSupportedException before any item is marked.
            foreach (var item in collection)
                MarkAsDirty(item);
        }

        public void Add<TInstance>(TInstance instance) where TInstance : class
        {
            Repository<TInstance>().Add(instance);
        }

        public void AddCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            CollectionPersister(collection).Add(collection);
        }

        public TInstance Attach<TInstance>(TInstance instance) where TInstance : class
        {
            return Repository<TInstance>().Attach(instance);
        }

        public IEnumerable<TInstance> AttachCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            return CollectionPersister(collection).Attach(collection);
        }

        public IEnumerable<TItem> ExecuteObjectReader<TItem, TParameter>(TParameter parameter)
            where TItem : class
            where TParameter : class
        {
            return Repository<TItem>().ExecuteObjectReader(parameter);
        }

        public IEnumerable<TItem> ExecuteObjectReader<TItem>() where TItem : class
        {
            return Repository<TItem>().ExecuteObjectReader();
        }

        /// <summary>
        /// Every repository saves in one scope, so the changes are stored together or not at all.
        /// </summary>
        public void SaveAll()
        {
            // Repositories save in dictionary enumeration order. An exception from one stops the
            // remaining ones and leaves the scope uncompleted, so this scope, or the outermost
            // scope it joined, fails.
            using (var scope = _ScopeManager.OpenScope())
            {
                foreach (var repository in _Repositories.Values)
                    repository.SaveAll();
                scope.Complete();
            }
        }
    }
}
