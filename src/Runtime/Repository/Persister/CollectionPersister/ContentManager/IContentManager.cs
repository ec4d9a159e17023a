using OverStore.Runtime.OverStoreContext;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager
{
    /// <summary>
    /// Represents an interface for iterating and filling collections which contains items from the data storages.
    /// </summary>
    /// <typeparam name="TCollection">The type of collection whicg should be handled.</typeparam>
    /// <typeparam name="TItem">The type of items in a collection.</typeparam>
    public interface IContentManager<TCollection, TItem> where TCollection : class where TItem : class
    {
        /// <summary>
        /// Fills the collection using enumerator of items specified.
        /// </summary>
        /// <param name="collection">The collection to fill the content of.</param>
        /// <param name="items">The items of the collection.</param>
        void FillCollection(TCollection collection, IEnumerable<TItem> items);

        /// <summary>
        /// Iterate throght all elements of the collection.
        /// </summary>
        /// <param name="collection">The collection to iterate through.</param>
        /// <returns>The enumeration over the collection specified.</returns>
        IEnumerable<TItem> IterateCollection(TCollection collection);
    }
}
