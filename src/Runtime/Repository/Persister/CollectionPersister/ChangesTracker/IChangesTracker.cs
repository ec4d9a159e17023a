using OverStore.Runtime.OverStoreContext;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.Persister.CollectionPersister.ChangesTracker
{
    /// <summary>
    /// Represents an interface for handling the changes in collections.
    /// </summary>
    /// <typeparam name="TCollection">The type of collection which is being handled here.</typeparam>
    /// <typeparam name="TItem">The type of items in a collection.</typeparam>
    public interface IChangesTracker<TCollection, TItem> where TCollection : class where TItem : class
    {
        /// <summary>
        /// Registers new item in the collection.
        /// </summary>
        /// <param name="collection">The collection to register new item for.</param>
        /// <param name="item">The item which is being added.</param>
        void RegisterItem(TCollection collection, TItem item);

        /// <summary>
        /// Gets deleted element by comparing the collection with it's origin set.
        /// </summary>
        /// <param name="collection">The collection to get deleted item from.</param>
        /// <param name="content">The content of a collection from where we have to find deleted items.</param>
        /// <returns>Enumerable set of the deleted items inside the collection.</returns>
        IEnumerable<TItem> GetDeletedItems(TCollection collection, IEnumerable<TItem> content);

        /// <summary>
        /// Rejects all changes which were made on the collection during the work with it.
        /// </summary>
        /// <param name="collection">The collection to reject all changes for.</param>
        void RejectChanges(TCollection collection);
    }
}
