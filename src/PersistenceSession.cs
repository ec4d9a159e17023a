/*
 * Thin facade that passes each load, save, delete, attach and read call unchanged to the
 * persistence service provider of the context it was built with. It opens scopes through that
 * context's scope manager and holds no state of its own beyond the context. Dispose releases only
 * the context's data storage. CommonRuntimeConfiguration gives each session its own context and
 * storage, so disposing one session leaves others working.
 */
namespace OverStore
{
    using System;
    using System.Collections.Generic;
    using Runtime.OverStoreContext;
    using Scoping;

    /// <summary>
    /// Session over the persistence service provider of its context; disposing it ends the session
    /// and disposes its data storage.
    /// </summary>
    internal sealed class PersistenceSession : IPersistenceSession
    {
        /// <summary>
        /// The only state; every call reads the provider or scope manager from it at the time of
        /// the call.
        /// </summary>
        private readonly IOverStoreContext _Context;

        public PersistenceSession(IOverStoreContext context)
        {
            // A null context is rejected at once, so the forwarding methods never need to check
            // it.
            if (context == null)
                throw new ArgumentNullException("context");
            _Context = context;
        }

        public bool Reload<TInstance>(TInstance instance) where TInstance : class
        {
            return _Context.PersistenceServiceProvider.Reload(instance);
        }

        public void ReloadCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            _Context.PersistenceServiceProvider.ReloadCollection(collection);
        }

        public void ReloadCollection<TInstance, TParameter>(IEnumerable<TInstance> collection, TParameter parameter)
            where TInstance : class
            where TParameter : class
        {
            _Context.PersistenceServiceProvider.ReloadCollection(collection, parameter);
        }

        public void Save<TInstance>(TInstance instance) where TInstance : class
        {
            _Context.PersistenceServiceProvider.Save(instance);
        }

        public void SaveCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class
        {
            _Context.PersistenceServiceProvider.SaveCollection(collection);
        }

        public void SaveAll()
        {
            _Context.PersistenceServiceProvider.SaveAll();
        }

        public void MarkAsDeleted<TInstance>(TInstance instance) where TInstance : class
        {
            _Context.PersistenceServiceProvider.MarkAsDeleted(instance);
        }

        public void Add<TInstance>(TInstance instance) where TInstance : class
        {
            _Context.PersistenceServiceProvider.Add(instance);
        }

        public TInstance Attach<TInstance>(TInstance instance) where TInstance : class
        {
            return _Context.PersistenceServiceProvider.Attach(instance);
        }

        /// <summary>
        /// Forwards to GetInstance, whereas GetByIdentifierOrDefault below uses
        /// GetInstanceOrDefault; that is the only difference between the two.
        /// </summary>
        public TInstance GetByIdentifier<TInstance, TIdentifier>(TIdentifier objectIdentifier) where TInstance : class
        {
            return _Context.PersistenceServiceProvider.GetInstance<TInstance, TIdentifier>(objectIdentifier);
        }

        public TInstance GetByIdentifierOrDefault<TInstance, TIdentifier>(TIdentifier objectIdentifier) where TInstance : class
        {
            return _Context.PersistenceServiceProvider.GetInstanceOrDefault<TInstance, TIdentifier>(objectIdentifier);
        }

        /// <summary>
        /// Both reader overloads return whatever sequence the provider produces, with nothing added
        /// here.
        /// </summary>
        public IEnumerable<TItem> CreateReader<TItem, TParameter>(TParameter parameter)
            where TParameter : class
            where TItem : class
        {
            return _Context.PersistenceServiceProvider.ExecuteObjectReader<TItem, TParameter>(parameter);
        }

        public IEnumerable<TItem> CreateReader<TItem>() where TItem : class
        {
            return _Context.PersistenceServiceProvider.ExecuteObjectReader<TItem>();
        }

        /// <summary>
        /// Scopes come from the context's scope manager, the same one for every call on this
        /// session.
        /// </summary>
        public OperationScope OpenScope()
        {
            return _Context.ScopeManager.OpenScope();
        }

        public void Dispose()
        {
            // Only the data storage is disposed; the provider and scope manager are not touched,
            // and methods called afterwards still forward to them.
            _Context.DataStorage.Dispose();
        }
    }
}
