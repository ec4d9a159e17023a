using OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.Persister.CollectionPersister.ContentManager
{
    /// <summary>
    /// Represents an interface for configuring a content manager.
    /// </summary>
    /// <typeparam name="TCollection">The type of collection of items which content manager should handle.</typeparam>
    /// <typeparam name="TItem">The type of items in a collection which content manager should handle.</typeparam>
    public interface IContentManagerConfiguration<TCollection, TItem>
        where TCollection : class
        where TItem : class
    {
        /// <summary>
        /// Creates a new instance of content manager which is suitable for the specified context.
        /// </summary>
        /// <param name="currentContext">The context for which <see cref="IContentManager{TCollection,TItem}"/> should be resolved.</param>
        /// <returns>New instance of a <see cref="IContentManager{TCollection,TItem}"/>.</returns>
        IContentManager<TCollection, TItem> CreateContentManager(IOverStoreContext currentContext);
    }
}
