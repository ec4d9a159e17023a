/*
 * Persists a whole collection by treating its items as the unit of work. Each operation iterates
 * the items through the content manager and forwards them to the persistence service provider,
 * surrounded by optional callbacks. Three reference-keyed dictionaries hold per-collection state.
 * The registry lists collections seen by Reload or Attach so that SaveAll can save them. The saved
 * and dirty sets stop Save and MarkAsDirty from repeating until AcceptChanges clears them. Attach
 * gives the changes tracker delegates for current content and for deleted items, from which Save
 * later marks removed items as deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.CallbackManager;
using OverStore.Runtime.Repository.CollectionRepository.ChangesTracker;
using OverStore.Runtime.Repository.CollectionRepository.ContentManager;
using OverStore.Runtime.Repository.CollectionRepository.DeletedItemsRetriever;
using OverStore.Runtime.Repository.DeferredLoader;

namespace OverStore.Runtime.Repository.CollectionRepository
{
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix",
        Justification = "<Pending>",
        MessageId = "OverStore.Runtime.Repository.CollectionRepository.PersistenceCollectionRepository`2")]
    public sealed class PersistenceCollectionRepository<TCollection, TItem> :
        Repository<TCollection> where TCollection : class
        where TItem : class
    {
        /// <summary>
        /// Collections are tracked by reference rather than by Equals, so two distinct collections
        /// with equal contents keep separate entries. Reload and Attach write this registry, and
        /// only SaveAll reads it.
        /// </summary>
        private readonly Dictionary<TCollection, int> _Registry =
            new Dictionary<TCollection, int>(ReferenceEqualityComparer<TCollection>.Instance);

        /// <summary>
        /// Save adds a collection here before any other check, so a repeated Save returns at once
        /// until AcceptChanges removes the entry. This holds even when the first Save stopped early
        /// because of a pending deferred load or a vetoed callback.
        /// </summary>
        private readonly IDictionary<TCollection, int> _SavedInstances =
            new Dictionary<TCollection, int>(ReferenceEqualityComparer<TCollection>.Instance);

        /// <summary>
        /// Lets MarkAsDirty mark a collection's items only once until AcceptChanges removes the
        /// entry.
        /// </summary>
        private readonly IDictionary<TCollection, int> _DirtyInstances =
            new Dictionary<TCollection, int>(ReferenceEqualityComparer<TCollection>.Instance);

        private readonly IContentManager<TCollection, TItem> _ContentManager;
        private readonly IChangesTracker<TCollection, TItem> _ChangesTracker;
        private readonly IPersistenceServiceProvider _Provider;
        private readonly IDeletedItemsRetriever<TCollection, TItem> _DeletedItemsRetriever;
        private readonly ICallbackManager<TCollection> _CallbackManager;
        private readonly IDeferredLoader<TCollection> _DeferredLoader;

        /// <summary>
        /// Only provider and contentManager are required. The other four dependencies may be null,
        /// and every use of them is guarded by a null check or a null test inside a delegate.
        /// </summary>
        public PersistenceCollectionRepository(IPersistenceServiceProvider provider,
            ICallbackManager<TCollection> callbackManager,
            IDeferredLoader<TCollection> deferredLoader,
            IContentManager<TCollection, TItem> contentManager,
            IChangesTracker<TCollection, TItem> changesTracker,
            IDeletedItemsRetriever<TCollection, TItem> deletedItemsRetriever)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            _Provider = provider;
            if (contentManager == null)
                throw new ArgumentNullException("contentManager");
            _ContentManager = contentManager;
            _ChangesTracker = changesTracker;
            _DeletedItemsRetriever = deletedItemsRetriever;
            _CallbackManager = callbackManager;
            _DeferredLoader = deferredLoader;
        }

        public override Type Type
        {
            get { return typeof (TCollection); }
        }

        /// <summary>
        /// Only collections registered by Reload or Attach are saved; one that was only added or
        /// marked is skipped. Save does not modify the registry, so enumerating its keys here stays
        /// valid.
        /// </summary>
        public override void SaveAll()
        {
            foreach (TCollection i in _Registry.Keys)
            {
                Save(i);
            }
        }

        public override void Reload(TCollection collection)
        {
            Debug.Assert(collection != null, "collection != null");
            // Registering before the deferred-loading check keeps a delayed collection listed for
            // SaveAll; Save then skips it while IsWaitForLoading reports true.
            _Registry[collection] = 0;

            // When deferred loading is enabled, the loader decides whether ParameterlessReload
            // runs now or later; otherwise the load runs immediately.
            if (_DeferredLoader != null && _DeferredLoader.IsEnabled)
                _DeferredLoader.LoadOrDelay(collection, ParameterlessReload);
            else
                ParameterlessReload(collection);
        }

        public override void Reload<TParameter>(TCollection collection, TParameter parameter)
        {
            Debug.Assert(collection != null, "collection != null");
            Debug.Assert(parameter != null, "parameter != null");
            _Registry[collection] = 0;

            // The lambda captures parameter, so a delayed load still reads with the same parameter
            // given here.
            if (_DeferredLoader != null && _DeferredLoader.IsEnabled)
                _DeferredLoader.LoadOrDelay(collection, i => ParameterizedReload(i, parameter));
            else
                ParameterizedReload(collection, parameter);
        }

        public override void Save(TCollection collection)
        {
            Debug.Assert(collection != null, "collection != null");

            if (_SavedInstances.ContainsKey(collection))
                return;

            _SavedInstances[collection] = 1;

            // A collection still waiting for its delayed load is not saved. Its saved entry
            // remains, though, so further Save calls before AcceptChanges skip it too.
            if (_DeferredLoader != null && _DeferredLoader.IsWaitForLoading(collection))
                return;

            // A Saving callback that returns false cancels saving the items and also suppresses
            // the Saved callback.
            if (_CallbackManager != null)
                if (!_CallbackManager.Callback(collection, PersistenceOperation.Saving))
                    return;

            foreach (TItem i in _ContentManager.IterateCollection(collection))
            {
                _Provider.Save(i);
            }

            if (_ChangesTracker != null)
            {
                // The tracker compares the collection against its current content to yield removed
                // items. Each one is marked as deleted and then saved within this same Save.
                foreach (TItem i in _ChangesTracker.GetDeletedItems(collection,
                    _ContentManager.IterateCollection(collection)))
                {
                    _Provider.MarkAsDeleted(i);
                    _Provider.Save(i);
                }
            }

            if (_CallbackManager != null)
                _CallbackManager.Callback(collection, PersistenceOperation.Saved);
        }

        public override void AcceptChanges(TCollection collection)
        {
            Debug.Assert(collection != null, "collection != null");

            // Remove returns whether the collection had been saved. Both entries are cleared even
            // while a deferred load is pending, so later Save and MarkAsDirty calls run again.
            bool wasSaved = _SavedInstances.Remove(collection);
            _DirtyInstances.Remove(collection);

            if (_DeferredLoader != null && _DeferredLoader.IsWaitForLoading(collection))
                return;

            // Only a collection that was saved gets a new tracking baseline. The tracker is reset,
            // then every current item is registered again, so later deletions are measured against
            // the present content.
            if (wasSaved)
            {
                if (_ChangesTracker != null)
                {
                    _ChangesTracker.RejectChanges(collection);
                    foreach (TItem i in _ContentManager.IterateCollection(collection))
                    {
                        _ChangesTracker.RegisterItem(collection, i);
                    }
                }
                if (_CallbackManager != null)
                    _CallbackManager.Callback(collection, PersistenceOperation.AcceptingChanges);
            }
        }

        /// <summary>
        /// Marks the items but leaves the registry and the saved and dirty sets untouched. The
        /// callback runs after the items, and its return value is ignored.
        /// </summary>
        public override void MarkAsDeleted(TCollection collection)
        {
            Debug.Assert(collection != null, "collection != null");

            foreach (TItem i in _ContentManager.IterateCollection(collection))
            {
                _Provider.MarkAsDeleted(i);
            }

            if (_CallbackManager != null)
                _CallbackManager.Callback(collection, PersistenceOperation.MarkingAsDeleted);
        }

        public override void MarkAsDirty(TCollection instance)
        {
            Debug.Assert(instance != null, "instance != null");

            // For example, two MarkAsDirty calls in a row mark the items only on the first; the
            // second finds the entry and returns.
            if (_DirtyInstances.ContainsKey(instance))
                return;

            _DirtyInstances[instance] = 1;

            foreach (TItem i in _ContentManager.IterateCollection(instance))
            {
                _Provider.MarkAsDirty(i);
            }
        }

        /// <summary>
        /// Adding does not register the collection, so SaveAll includes it only if it is also
        /// reloaded or attached.
        /// </summary>
        public override void Add(TCollection collection)
        {
            Debug.Assert(collection != null, "collection != null");

            foreach (TItem i in _ContentManager.IterateCollection(collection))
            {
                _Provider.Add(i);
            }
            if (_CallbackManager != null)
                _CallbackManager.Callback(collection, PersistenceOperation.Adding);
        }

        public override TCollection Attach(TCollection collection)
        {
            // There is no null assertion here; a null collection fails on this dictionary write.
            _Registry[collection] = 0;
            // ToList finishes iterating the collection before FillCollection writes the attached
            // items back into that same collection.
            List<TItem> result = _ContentManager.IterateCollection(collection).Select
                (i => _Provider.Attach(i)).ToList();
            _ContentManager.FillCollection(collection, result);
            Func<TCollection, IEnumerable<TItem>> getContent = c => _ContentManager.IterateCollection(c);
            // The argument is ignored; storage content is read as every TItem the provider's
            // reader returns, with no parameter.
            Func<TCollection, IEnumerable<TItem>> getStorageContent = c => _Provider.ExecuteObjectReader<TItem>();
            // Without a deleted-items retriever, the tracker's deleted-items delegate yields an
            // empty sequence.
            if (_ChangesTracker != null)
                _ChangesTracker.Attach(collection, getContent, c =>
                    _DeletedItemsRetriever == null
                        ? Enumerable.Empty<TItem>()
                        : _DeletedItemsRetriever.GetDeletedItems(c, getContent, getStorageContent));
            return collection;
        }

        public override TCollection Attach<TParameter>(TCollection collection, TParameter parameter)
        {
            _Registry[collection] = 0;
            List<TItem> result = _ContentManager.IterateCollection(collection).Select
                (i => _Provider.Attach(i)).ToList();
            _ContentManager.FillCollection(collection, result);
            Func<TCollection, IEnumerable<TItem>> getContent = c => _ContentManager.IterateCollection(c);
            // Storage content here is read with the captured attach parameter, unlike the
            // parameterless overload.
            Func<TCollection, IEnumerable<TItem>> getStorageContent = c => _Provider.
                ExecuteObjectReader<TItem, TParameter>(parameter);
            if (_ChangesTracker != null)
                _ChangesTracker.Attach(collection, getContent, c =>
                    _DeletedItemsRetriever == null
                        ? Enumerable.Empty<TItem>()
                        : _DeletedItemsRetriever.GetDeletedItems(c, getContent, getStorageContent));

            return collection;
        }

        /// <summary>
        /// A DataLoading callback returning false aborts the reload before the tracker is reset,
        /// leaving the collection and its tracking untouched.
        /// </summary>
        private void ParameterlessReload(TCollection collection)
        {
            if (_CallbackManager != null)
                if (!_CallbackManager.Callback(collection, PersistenceOperation.DataLoading))
                    return;

            if (_ChangesTracker != null)
                _ChangesTracker.RejectChanges(collection);

            IEnumerable<TItem> newEnumeration = _Provider.ExecuteObjectReader<TItem>();
            // Registration happens lazily as FillCollection enumerates, so only items it actually
            // enumerates are registered, and enumerating twice registers them twice.
            IEnumerable<TItem> resultedEnumeration = _ChangesTracker == null
                ? newEnumeration
                : new InternalEnumerable<TItem>(newEnumeration, item => _ChangesTracker.RegisterItem(collection, item));

            _ContentManager.FillCollection(collection, resultedEnumeration);

            if (_CallbackManager != null)
                _CallbackManager.Callback(collection, PersistenceOperation.DataLoaded);
        }

        private void ParameterizedReload<TParameter>(TCollection collection, TParameter parameter)
            where TParameter : class
        {
            if (_CallbackManager != null)
                if (!_CallbackManager.Callback(collection, PersistenceOperation.DataLoading))
                    return;

            if (_ChangesTracker != null)
                _ChangesTracker.RejectChanges(collection);

            IEnumerable<TItem> newEnumeration = _Provider.ExecuteObjectReader<TItem, TParameter>(parameter);
            IEnumerable<TItem> resultedEnumeration = _ChangesTracker == null
                ? newEnumeration
                : new InternalEnumerable<TItem>(newEnumeration, item => _ChangesTracker.RegisterItem(collection, item));

            _ContentManager.FillCollection(collection, resultedEnumeration);

            if (_CallbackManager != null)
                _CallbackManager.Callback(collection, PersistenceOperation.DataLoaded);
        }

        /// <summary>
        /// Runs an action on each element just before yielding it. Nothing runs until the sequence
        /// is enumerated, and each new enumeration runs the action again for every element.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible",
            Justification = "<Pending>")]
        private class InternalEnumerable<T> : IEnumerable<T>
        {
            public InternalEnumerable(IEnumerable<T> innerEnumerable, Action<T> processElement)
            {
                if (innerEnumerable == null)
                    throw new ArgumentNullException("innerEnumerable");
                InnerEnumerable = innerEnumerable;
                if (processElement == null)
                    throw new ArgumentNullException("processElement");
                ProcessElement = processElement;
            }

            private IEnumerable<T> InnerEnumerable { get; set; }
            private Action<T> ProcessElement { get; set; }

            #region IEnumerable<T> Members

            public IEnumerator<T> GetEnumerator()
            {
                foreach (T element in InnerEnumerable)
                {
                    ProcessElement(element);
                    yield return element;
                }
            }

            #endregion

            #region IEnumerable Members

            /// <summary>
            /// The non-generic enumerator repeats the same per-element action, so either
            /// enumeration path registers items.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                foreach (T element in InnerEnumerable)
                {
                    ProcessElement(element);
                    yield return element;
                }
            }

            #endregion
        }
    }
}
