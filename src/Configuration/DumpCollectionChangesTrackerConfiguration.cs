using System;
using OverStore.Configuration.Repository.Persister.CollectionPersister.ChangesTracker;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ChangesTracker;

namespace OverStore.Configuration
{
    /// <summary>
    /// Configures the changes tracker which detects collection changes by comparing the collection content with its dump.
    /// </summary>
    /// <typeparam name="TCollection">The collection type.</typeparam>
    /// <typeparam name="TItem">The collection item type.</typeparam>
    public sealed class DumpCollectionChangesTrackerConfiguration<TCollection, TItem> : IChangesTrackerConfiguration<TCollection, TItem>
        where TCollection : class
        where TItem : class
    {
        /// <summary>
        /// Creates the collection changes tracker.
        /// </summary>
        /// <param name="currentContext">The current OverStore context.</param>
        /// <returns>The collection changes tracker.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>currentContext</c> is null.</exception>
        public IChangesTracker<TCollection, TItem> CreateCollectionChangesTracker(IOverStoreContext currentContext)
        {
            // The context is checked only for null; the tracker itself does not receive it.
            if (currentContext == null) throw new ArgumentNullException("currentContext");
            // A fresh tracker per call, so dump state is never shared between trackers.
            return new DumpCollectionChangesTracker<TCollection, TItem>();
        }
    }
}
