/*
 * Loads, adds, deletes and saves a collection by working on its items, with the collection's
 * contents reached only through the content manager and each item persisted through the item
 * repository. Reload resets the changes tracker, reads items from the object reader and wraps them
 * so that each item is registered with the tracker at the moment the content manager takes it
 * while filling the collection. Save asks the tracker which items were removed, marks and saves
 * those, then saves every item still in the collection, and AcceptChanges rebuilds the tracker's
 * registrations from the current contents. Tracker, reader, content manager and repository
 * exceptions caught here are rethrown as PersisterException, and the item repository is resolved
 * from the provider on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using OverStore.Runtime.ObjectReader;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ChangesTracker;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.Persister.CollectionPersister
{
    /// <summary>
    /// Collection persister for rdbms.
    /// </summary>
    /// <typeparam name="TCollection">Collection type.</typeparam>
    /// <typeparam name="TItem">Collection item type.</typeparam>
    public sealed class RdbmsCollectionPersister<TCollection, TItem> : IPersister<TCollection>
        where TCollection : class
        where TItem : class 
    {
        /// <summary>
        /// Holds the items registered for each collection; Save relies on it to find items that are
        /// no longer in the collection.
        /// </summary>
        private readonly IChangesTracker<TCollection, TItem> _ChangesTracker;
        /// <summary>
        /// Fills and iterates the collection; every read or write of the collection's contents in
        /// this class goes through it.
        /// </summary>
        private readonly IContentManager<TCollection, TItem> _ContentManager;
        /// <summary>
        /// Source of the items on Reload, with or without a parameter.
        /// </summary>
        private readonly IObjectReader<TItem> _ContentReader;
        /// <summary>
        /// Used only to look up the item repository.
        /// </summary>
        private readonly IPersistenceServiceProvider _RegistryLocator;

        /// <summary>
        /// Null until ItemRepository is first read, then cached for the life of this persister.
        /// </summary>
        private IRepository<TItem> _ItemRepository;
        private IRepository<TItem> ItemRepository
        {
            get
            {
                // The lookup happens on first access rather than in the constructor, so building
                // the persister does not ask the provider for the item repository.
                if (_ItemRepository == null)
                    _ItemRepository = _RegistryLocator.GetRepository<TItem>();
                return _ItemRepository;
            }
        }

        /// <summary>
        /// Init the RdbmsCollectionPersister.
        /// </summary>
        /// <param name="provider">Services provider.</param>
        /// <param name="reader">Collection contents reader.</param>
        /// <param name="changesTracker">Collection state change tracker.</param>
        /// <param name="contentManager">Collection content manager.</param>
        public RdbmsCollectionPersister(
            IPersistenceServiceProvider provider,
            IObjectReader<TItem> reader,
            IChangesTracker<TCollection, TItem> changesTracker,
            IContentManager<TCollection, TItem> contentManager)
        {
            // Each argument is checked just before its field is assigned, so the first null
            // argument in this order raises ArgumentNullException.
            if (provider == null) throw new ArgumentNullException("provider");
            _RegistryLocator = provider;
            if (reader == null) throw new ArgumentNullException("reader");
            _ContentReader = reader;
            if (changesTracker == null) throw new ArgumentNullException("changesTracker");
            _ChangesTracker = changesTracker;
            if (contentManager == null) throw new ArgumentNullException("contentManager");
            _ContentManager = contentManager;
        }

        /// <summary>
        /// Reload the collection.
        /// </summary>
        /// <param name="collection">Collection.</param> 
        /// <exception cref="PersisterException">reload is invalid.</exception>
        public void Reload(TCollection collection)
        {
            // Debug.Assert is compiled only in debug builds, so in release a null collection is
            // passed on to the tracker.
            Debug.Assert(collection != null, "Reload null collection.");
            try
            {
                // This must run before FillCollection, because the registrations made during the
                // fill below are the ones the tracker keeps afterwards.
                _ChangesTracker.RejectChanges(collection);
                //Read and register results
                IEnumerable<TItem> results = _ContentReader.ExecuteObjectReader();
                // Registration is lazy: RegisterItem runs for an item only when FillCollection
                // enumerates it, just before that item is handed over. If FillCollection stops
                // early, the remaining items are never registered; if it enumerates twice, the
                // reader's results are enumerated again and each item is registered again.
                results = new InternalEnumerable<TItem>(
                    results,
                    item => _ChangesTracker.RegisterItem(collection, item));
                // Errors from RegisterItem are raised here, during enumeration, and reach the
                // ChangesTrackerException handler below.
                _ContentManager.FillCollection(collection, results);
            }
            catch (ChangesTrackerException ex)
            {
                // The three handled failure types are wrapped with the same message, and the
                // caught exception is kept as the inner exception; any other exception type
                // propagates unchanged.
                throw new PersisterException("Error occured during reload collection.", ex);
            }
            catch (ObjectReaderException ex)
            {
                throw new PersisterException("Error occured during reload collection.", ex);
            }
            catch (ContentManagerException ex)
            {
                throw new PersisterException("Error occured during reload collection.", ex);
            }
        }

        /// <summary>
        /// Reload the collection.
        /// </summary>
        /// <typeparam name="TParameter">Parameter type.</typeparam>
        /// <param name="collection">Collection.</param>
        /// <param name="parameter">Value of collection reader parameter.</param>
        /// <exception cref="PersisterException">reload is invalid.</exception>
        public void Reload<TParameter>(TCollection collection, TParameter parameter) where TParameter:class
        {
            Debug.Assert(collection != null, "Reload null collection.");
            Debug.Assert(parameter != null, "Reload collection with null parameter.");
            try
            {
                _ChangesTracker.RejectChanges(collection);
                //Read and register results
                IEnumerable<TItem> results = _ContentReader.ExecuteObjectReader(parameter);
                // Same lazy registration as the parameterless Reload; only the reader call
                // differs, receiving the parameter.
                results = new InternalEnumerable<TItem>(
                    results,
                    item => _ChangesTracker.RegisterItem(collection, item));
                _ContentManager.FillCollection(collection, results);
            }
            catch (ChangesTrackerException ex)
            {
                throw new PersisterException("Error occured during reload collection.", ex);
            }
            catch (ObjectReaderException ex)
            {
                throw new PersisterException("Error occured during reload collection.", ex);
            }
            catch (ContentManagerException ex)
            {
                throw new PersisterException("Error occured during reload collection.", ex);
            }
        }

        /// <summary>
        /// Reload the collection.
        /// </summary>
        /// <param name="collection">Collection.</param>
        /// <param name="objectData">Object data.</param>
        /// <exception cref="PersisterException">reload is invalid.</exception>
        public void Reload(TCollection collection, IRecord objectData)
        {
            Debug.Assert(collection != null, "Reload null collection.");
            Debug.Assert(objectData != null, "Reload collection using null object data.");
            // objectData is not used beyond the assert; the collection reloads exactly as in the
            // parameterless Reload.
            Reload(collection);
        }

        /// <summary>
        /// Mark the collection as deleted.
        /// </summary>
        /// <param name="instance">Collection.</param>
        /// <exception cref="PersisterException">An error occured.</exception>
        public void MarkAsDeleted(TCollection instance)
        {
            Debug.Assert(instance != null, "Mark null collection as delete.");
            try
            {
                // Each current item is marked through the item repository. If the repository
                // throws partway, items already marked stay marked and the error is wrapped.
                foreach (TItem item in _ContentManager.IterateCollection(instance))
                    ItemRepository.MarkAsDeleted(item);
            }
            catch (ContentManagerException ex)
            {
                throw new PersisterException("Error occured during MarkAsDeleted", ex);
            }
            catch (RepositoryException ex)
            {
                throw new PersisterException("Error occured during MarkAsDeleted", ex);
            }
        }

        /// <summary>
        /// Add the collection to repository.
        /// </summary>
        /// <param name="instance">Collection.</param>
        /// <exception cref="PersisterException">An error occured.</exception>
        public void Add(TCollection instance)
        {
            Debug.Assert(instance != null, "Add null collection");
            try
            {
                // Each current item is added to the item repository; nothing about the collection
                // itself is recorded here. A failure partway leaves earlier items added.
                foreach (TItem item in _ContentManager.IterateCollection(instance))
                    ItemRepository.Add(item);
            }
            catch (ContentManagerException ex)
            {
                throw new PersisterException("Error occured during Add.", ex);
            }
            catch (RepositoryException ex)
            {
                throw new PersisterException("Error occured during Add.", ex);
            }
        }

        /// <summary>
        /// Attach the attachable collection to reattachable collection.
        /// </summary>
        /// <param name="instanceToAttach">Detached instance to apply.</param>
        /// <param name="actualInstance">Reattachable instance.</param>
        /// <param name="options">Attach options.</param>
        /// <exception cref="NotSupportedException">Attaching collections is not supported.</exception>
        public void Attach(TCollection instanceToAttach, TCollection actualInstance, AttachOptions options)
        {
            Debug.Assert(instanceToAttach != null, "Attach null collection.");
            Debug.Assert(actualInstance != null, "Apply attached data to null instance.");
            // Always throws, whatever the options; the asserts above only run in debug builds.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Save the collection.
        /// </summary>
        /// <param name="collection">Collection to save.</param>
        /// <exception cref="PersisterException">Error occured during save.</exception>
        public void Save(TCollection collection)
        {
            // Save never updates the tracker's registrations, so the items it reports as deleted
            // stay the same until AcceptChanges or Reload resets the tracker.
            Debug.Assert(collection != null, "Save null collection.");
            try
            {
                //Mark deleted and save deleted items
                foreach (TItem deleted in _ChangesTracker.GetDeletedItems(collection, _ContentManager.IterateCollection(collection)))
                {
                    // Each removed item is marked and then saved at once, so deletions are written
                    // before any remaining item is saved.
                    ItemRepository.MarkAsDeleted(deleted);
                    // The tracker gets the current contents from the content manager and compares
                    // them with its registrations to produce this sequence.
                    ItemRepository.Save(deleted);
                }
                //Save all items
                foreach (TItem item in _ContentManager.IterateCollection(collection))
                    ItemRepository.Save(item);
            }
            catch (ChangesTrackerException ex)
            {
                // Failures are wrapped as in Reload, with the caught exception kept as the inner
                // exception.
                throw new PersisterException("Error occured during reload collection.", ex);
            }
            catch (RepositoryException ex)
            {
                throw new PersisterException("Error occured during reload collection.", ex);
            }
            catch (ContentManagerException ex)
            {
                throw new PersisterException("Error occured during reload collection.", ex);
            }
        }

        /// <summary>
        /// Accept collection changes.
        /// </summary>
        /// <param name="instance">Collection.</param>
        /// <exception cref="PersisterException">An error occured.</exception>
        public void AcceptChanges(TCollection instance)
        {
            Debug.Assert(instance != null, "Accept changes on null instance.");
            try
            {
                // Resetting and then registering every current item leaves the tracker's
                // registrations matching the collection exactly as it is now.
                _ChangesTracker.RejectChanges(instance);
                // If iteration or registration fails partway, the tracker holds only the items
                // registered so far, and the error is wrapped.
                foreach(TItem item in _ContentManager.IterateCollection(instance))
                    _ChangesTracker.RegisterItem(instance, item);
            }
            catch (ChangesTrackerException ex)
            {
                throw new PersisterException("Error occured during accept collection changes.", ex);
            }
            catch (ContentManagerException ex)
            {
                throw new PersisterException("Error occured during accept collection changes.", ex);
            }
        }

        #region InternalEnumerable class

        /// <summary>
        /// Enumerator to wrap another enumerator and call another method after element access.
        /// </summary>
        /// <typeparam name="T">Element type.</typeparam>
        private class InternalEnumerable<T> : IEnumerable<T>
        {
            /// <summary>
            /// The sequence being wrapped, enumerated anew on each GetEnumerator call.
            /// </summary>
            private IEnumerable<T> _InnerEnumerable;
            /// <summary>
            /// Runs once per element each time that element is reached during enumeration.
            /// </summary>
            private Action<T> _ProcessElement;

            /// <summary>
            /// Both arguments are required; each is checked before it is assigned.
            /// </summary>
            public InternalEnumerable(IEnumerable<T> innerEnumerable, Action<T> processElement)
            {
                if(innerEnumerable == null)
                    throw new ArgumentNullException("innerEnumerable");
                InnerEnumerable = innerEnumerable;
                if (processElement == null)
                    throw new ArgumentNullException("processElement");
                ProcessElement = processElement;
            }

            /// <summary>
            /// Inner enumerable.
            /// </summary>
            private IEnumerable<T> InnerEnumerable
            {
                get { return _InnerEnumerable; }
                set { _InnerEnumerable = value; }
            }

            /// <summary>
            /// Action to call after element access.
            /// </summary>
            private Action<T> ProcessElement
            {
                get { return _ProcessElement; }
                set { _ProcessElement = value; }
            }

            /// <summary>
            /// Get enumerator.
            /// </summary>
            /// <returns>Enumerator.</returns>
            public IEnumerator<T> GetEnumerator()
            {
                // The iterator body runs only as the consumer calls MoveNext, and the action
                // finishes for an element before that element is returned, so a throwing action
                // stops enumeration before the consumer sees it.
                foreach (T element in InnerEnumerable)
                {
                    ProcessElement(element);
                    yield return element;
                }
            }

            /// <summary>
            /// Get the enumerator.
            /// </summary>
            /// <returns>Enumerator.</returns>
            IEnumerator IEnumerable.GetEnumerator()
            {
                // The non-generic enumerator repeats the same loop, so the action also runs for
                // consumers that enumerate through IEnumerable.
                foreach (T element in InnerEnumerable)
                {
                    ProcessElement(element);
                    yield return element;
                }
            }
        }

        #endregion //InternalEnumerable class
    }
}
