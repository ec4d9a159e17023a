/*
 * Persists whole collections of TInstance by passing each element to the persistence service
 * provider. A changes tracker remembers, per collection, the items used as its baseline, and Save
 * deletes the items it reports as removed. Collections are keyed by reference identity. Each
 * collection is saved at most once per operation scope, and the scope manager's exit events reset
 * this per-scope state. Only ICollection instances are supported, because Reload and Attach clear
 * and refill the caller's collection in place.
 */
namespace OverStore.Runtime.CollectionPersisting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using ObjectRepository;
    using PersistenceServiceProvider;
    using Scoping.Manager;

    public class GenericCollectionPersister<TInstance> : ICollectionPersister<TInstance>
        where TInstance : class
    {
        /// <summary>
        /// Holds each collection's baseline items; Save asks it for removed items, and reloads,
        /// attaches and completed scopes replace the baseline.
        /// </summary>
        private readonly DumpCollectionPersisterChangesTracker<TInstance> _ChangesTracker = new DumpCollectionPersisterChangesTracker<TInstance>();

        /// <summary>
        /// Collections already saved in the current scope, keyed by reference so two distinct lists
        /// with equal contents stay separate; the int value only marks presence.
        /// </summary>
        private readonly IDictionary<IEnumerable<TInstance>, int> _SavedInstances = new Dictionary<IEnumerable<TInstance>, int>(ReferenceEqualityComparer<IEnumerable<TInstance>>.Instance);
        private readonly IDictionary<IEnumerable<TInstance>, int> _DirtyInstances = new Dictionary<IEnumerable<TInstance>, int>(ReferenceEqualityComparer<IEnumerable<TInstance>>.Instance);

        private readonly IPersistenceServiceProvider _Provider;
        private readonly OperationScopeManager _OperationScopeManager;

        public GenericCollectionPersister(OperationScopeManager operationScopeManager, IPersistenceServiceProvider provider)
        {
            if (ReferenceEquals(provider, null)) throw new ArgumentNullException("provider");
            if (ReferenceEquals(operationScopeManager, null)) throw new ArgumentNullException("operationScopeManager");
            _OperationScopeManager = operationScopeManager;
            _Provider = provider;
            // The handler receives the scope manager's exit events and resets the per-scope state
            // after each scope.
            _OperationScopeManager.ScopeExited += OnScopeCompleted;
        }

        public bool SupportCollectionPersisting(IEnumerable<TInstance> collection)
        {
            if (ReferenceEquals(collection, null)) throw new ArgumentNullException("collection");
            // A plain sequence such as a LINQ query is rejected, because Reload and Attach must
            // clear and refill the collection.
            return collection as ICollection<TInstance> != null;
        }

        public void Reload(IEnumerable<TInstance> collection)
        {
            if (ReferenceEquals(collection, null)) throw new ArgumentNullException("collection");

            var targetCollection = (ICollection<TInstance>)collection;
            // The old contents and baseline are dropped before reading, so the collection ends up
            // holding only what the reader returns.
            targetCollection.Clear();

            if (_ChangesTracker != null) 
                _ChangesTracker.RejectChanges(collection);

            // Each read element is added and registered, so the loaded contents become the
            // baseline for later Save calls.
            foreach (TInstance element in _Provider.ExecuteObjectReader<TInstance>())
            {
                _ChangesTracker.RegisterItem(collection, element);
                targetCollection.Add(element);
            }
        }

        public void Reload<TParameter>(IEnumerable<TInstance> collection, TParameter parameter) where TParameter : class
        {
            if (ReferenceEquals(collection, null)) throw new ArgumentNullException("collection");

            var targetCollection = (ICollection<TInstance>)collection;
            if (_ChangesTracker != null)
                _ChangesTracker.RejectChanges(collection);
            // Same steps as the parameterless reload, except that the tracker is reset before the
            // collection is cleared and the reader receives the parameter.
            targetCollection.Clear();
            
            foreach (TInstance element in _Provider.ExecuteObjectReader<TInstance, TParameter>(parameter))
            {
                _ChangesTracker.RegisterItem(collection, element);
                targetCollection.Add(element);
            }
        }

        public void Save(IEnumerable<TInstance> collection)
        {
            Debug.Assert(collection != null, "collection != null");
            // A repeated Save of the same collection within one scope returns at once; the mark is
            // set before iterating, so a nested call made while items are saved also returns.
            if (_SavedInstances.ContainsKey(collection))
                return;
            _SavedInstances[collection] = 1;

            foreach (var item in collection)
            {
                _Provider.Save(item);
            }
            // The baseline stays unchanged until the scope completes, so items removed since the
            // last load or completed save are still reported here.
            foreach (var removedInstance in _ChangesTracker.GetDeletedItems(collection))
            {
                _Provider.MarkAsDeleted(removedInstance);
                // Each removed item is marked as deleted and then saved within this same Save
                // call.
                _Provider.Save(removedInstance);
            }
        }

        /// <summary>
        /// After the scope completes, each saved collection's current contents become its new
        /// baseline; the per-scope marks are cleared when the scope completes or fails.
        /// </summary>
        private void OnScopeCompleted(object sender, OperationScopeActionEventArgs e)
        {
            // The baseline is refreshed only after success; after a failure the old baseline
            // stays, so a later Save reports the same removed items again.
            if (e.Action == OperationScopeAction.PostCompleting)
            {
                foreach (var collection in _SavedInstances.Keys)
                {
                    if (this._ChangesTracker != null)
                    {
                        // Rejecting and then re-registering the current items makes them the new
                        // baseline: a list loaded as {a, b, c} and saved as {a, c} has baseline
                        // {a, c} afterwards, so b is not deleted a second time.
                        _ChangesTracker.RejectChanges(collection);
                        foreach (var item in collection)
                            _ChangesTracker.RegisterItem(collection, item);
                    }
                }
            }
            if (e.Action == OperationScopeAction.PostCompleting || e.Action == OperationScopeAction.PostFailing)
            {
                _SavedInstances.Clear();
                _DirtyInstances.Clear();
            }
        }

        public void Add(IEnumerable<TInstance> collection)
        {
            if (ReferenceEquals(collection, null)) throw new ArgumentNullException("collection");

            // Each element is added on its own, and the tracker is not updated here.
            foreach (var item in collection)
                _Provider.Add(item);
        }

        public void MarkAsDeleted(IEnumerable<TInstance> collection)
        {
            // Marks every element; the collection itself and its baseline are left unchanged.
            foreach (var item in collection)
                _Provider.MarkAsDeleted(item);
        }

        public IEnumerable<TInstance> Attach(IEnumerable<TInstance> collection)
        {
            if (ReferenceEquals(collection, null)) throw new ArgumentNullException("collection");

            var result = (ICollection<TInstance>)collection;
           // Attach may return an instance other than the one given, so results are collected
           // first; ToList runs every Attach call before Clear empties the source that the lazy
           // Select reads from, and the original order is kept.
           var attachedItemsCollection = result.Select(i => _Provider.Attach(i)).ToList();
            result.Clear();
            foreach (var item in attachedItemsCollection)
                result.Add(item);

            if (_ChangesTracker != null)
                _ChangesTracker.Attach(collection, _ => Enumerable.Empty<TInstance>());
            

            return collection;
        }
    }
}
