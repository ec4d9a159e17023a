using OverStore.Runtime.Repository.Persister.CollectionPersister.ChangesTracker;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.Persister.CollectionPersister.ChangesTracker
{
    /// <summary>
    /// Represents an interface for configuring a collection changes tracker.
    /// </summary>
    /// <typeparam name="TCollection">The type of collection of items which collection changes tracker should handle.</typeparam>
    /// <typeparam name="TItem">The type of items in a collection which collection changes tracker should handle.</typeparam>
    public interface IChangesTrackerConfiguration<TCollection, TItem>
        where TCollection : class
        where TItem : class
    {
        /// <summary>
        /// Creates a new instance of changes tracker which is suitable for the specified context.
        /// </summary>
        /// <param name="currentContext">The context for which <see cref="IChangesTracker{TCollection,TItem}"/> should be resolved.</param>
        /// <returns>New instance of a <see cref="IChangesTracker{TCollection,TItem}"/>.</returns>
        IChangesTracker<TCollection, TItem> CreateCollectionChangesTracker(IOverStoreContext currentContext);
    }
}
