/*
 * Keeps a snapshot, per collection object, of the items it held, so that items later missing from
 * it can be reported as deleted. Collections and items are both matched by reference, never by
 * Equals, so two equal lists are tracked separately. RegisterItem and Attach fill a snapshot,
 * GetDeletedItems compares it with the collection's current content, and RejectChanges drops it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using OverStore.Runtime.ObjectRepository;

namespace OverStore.Runtime.CollectionPersisting
{
    public sealed class DumpCollectionPersisterChangesTracker<TInstance>
         where TInstance : class
    {
        /// <summary>
        /// The Int32 values are always 0; the inner dictionaries serve only as reference-keyed sets
        /// of items.
        /// </summary>
        readonly Dictionary<IEnumerable<TInstance>, Dictionary<TInstance, Int32>> _CollectionRegistry
            = new Dictionary<IEnumerable<TInstance>, Dictionary<TInstance, Int32>>(ReferenceEqualityComparer<IEnumerable<TInstance>>.Instance);

        /// <summary>
        /// Runs lazily as an iterator: the current items are read only when the result is first
        /// enumerated, and an unregistered collection yields nothing. Example: a snapshot of {a, b,
        /// c} and current content of {a, c} yields b.
        /// </summary>
        public IEnumerable<TInstance> GetDeletedItems(IEnumerable<TInstance> collection)
        {
            // The same item reference may appear twice in the collection.
            HashSet<TInstance> currentCollectionAsRepository = new HashSet<TInstance>(collection, ReferenceEqualityComparer<TInstance>.Instance);
            Dictionary<TInstance, Int32> originalCollection;

            if (this._CollectionRegistry.TryGetValue(collection, out originalCollection))
            {
                foreach (var item in originalCollection.Keys)
                {
                    if (!currentCollectionAsRepository.Contains(item))
                    {
                        yield return item;
                    }
                }
            }

            yield break;
        }

        public void RegisterItem(IEnumerable<TInstance> collection, TInstance item)
        {
            if (!this._CollectionRegistry.ContainsKey(collection))
                this._CollectionRegistry.Add(collection, new Dictionary<TInstance, int>(ReferenceEqualityComparer<TInstance>.Instance));

            var originalCollection = this._CollectionRegistry[collection];

            // Indexer assignment makes registering the same item twice harmless.
            originalCollection[item] = 0;
        }

        /// <summary>
        /// Removes collection from register.
        /// </summary>
        public void RejectChanges(IEnumerable<TInstance> collection)
        {
            this._CollectionRegistry.Remove(collection);
        }

        public void Attach(IEnumerable<TInstance> collection, Func<IEnumerable<TInstance>, IEnumerable<TInstance>> getDeletedItems)
        {
            Debug.Assert(collection != null, "Attaching null collection.");
            Debug.Assert(getDeletedItems != null, "GetDeletedItems delegate is null.");

            // Attaching an already tracked collection rebuilds its snapshot from its current items.
            Dictionary<TInstance, Int32> tracker;

            if (!this._CollectionRegistry.TryGetValue(collection, out tracker))
            {
                tracker = new Dictionary<TInstance, int>(ReferenceEqualityComparer<TInstance>.Instance);
                this._CollectionRegistry.Add(collection, tracker);
            }
            else
            {
                tracker.Clear();
            }

            // Union keeps each reference once, so the Add calls cannot meet a duplicate key even
            // when a deleted item is also still present.
            foreach (var item in collection.Union(getDeletedItems(collection), ReferenceEqualityComparer<TInstance>.Instance))
                tracker.Add(item, 0);
        }

    }
}
