/*
 * Names a configuration type that yields NotSupportedDeletedItemsRetriever for a collection and
 * item type pair, with all creation behavior inherited from SingletonConfiguration.
 */
using OverStore.Configuration.ComponentModel;
using OverStore.Runtime.Repository.CollectionRepository.DeletedItemsRetriever;

namespace OverStore.Configuration.Repository.CollectionRepository.DeletedItemsRetriever
{
    public sealed class NotSupportedDeletedItemsRetrieverConfiguration<TCollection, TItem> : SingletonConfiguration<IDeletedItemsRetriever<TCollection, TItem>, NotSupportedDeletedItemsRetriever<TCollection, TItem>>
        where TCollection : class
        where TItem : class
    {
    }
}
