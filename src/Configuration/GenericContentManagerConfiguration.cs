/*
 * Configuration with no settings that creates a new GenericContentManager for every call, checking
 * only that a context is given.
 */
using System;
using OverStore.Configuration.Repository.Persister.CollectionPersister.ContentManager;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes generic content manager configuration.
    /// </summary>
    public sealed class GenericContentManagerConfiguration<TCollection, TItem> : IContentManagerConfiguration<TCollection, TItem>
        where TCollection : class
        where TItem : class
    {
        #region IContentManagerConfiguration<TCollection,TItem> Members

        /// <summary>
        /// Creates generic content manager.
        /// </summary>
        public IContentManager<TCollection, TItem> CreateContentManager(Runtime.OverStoreContext.IOverStoreContext currentContext)
        {
            if (currentContext == null) throw new ArgumentNullException("currentContext");
            // The context is not used beyond the null check, and no instance is shared between
            // calls.
            return new GenericContentManager<TCollection, TItem>();
        }

        #endregion
    }
}
