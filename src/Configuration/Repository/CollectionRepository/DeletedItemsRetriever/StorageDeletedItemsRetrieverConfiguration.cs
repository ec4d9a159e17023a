/*
 * Binds the deleted-items retriever interface to StorageDeletedItemsRetriever through
 * SingletonConfiguration and adds no members of its own. Both the collection type and the item
 * type must be reference types.
 */
using OverStore.Configuration.ComponentModel;
using OverStore.Runtime.Repository.CollectionRepository.DeletedItemsRetriever;

namespace OverStore.Configuration.Repository.CollectionRepository.DeletedItemsRetriever
{
    public sealed class StorageDeletedItemsRetrieverConfiguration<TCollection, TItem> : SingletonConfiguration<IDeletedItemsRetriever<TCollection, TItem>, StorageDeletedItemsRetriever<TCollection, TItem>> where TCollection : class where TItem : class
    {
    }
}
