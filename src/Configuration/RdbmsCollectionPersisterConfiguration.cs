/*
 * Configures a persister for a collection whose items are handled by three parts: a reader for the
 * content, a changes tracker and a content manager. CreatePersister builds each part from the same
 * context and passes them, along with the context's persistent service provider, to a new
 * RdbmsCollectionPersister.
 */
using OverStore.Configuration.ObjectReader;
using OverStore.Configuration.Repository.Persister;
using OverStore.Configuration.Repository.Persister.CollectionPersister.ChangesTracker;
using OverStore.Configuration.Repository.Persister.CollectionPersister.ContentManager;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.Persister;
using OverStore.Runtime.Repository.Persister.CollectionPersister;

namespace OverStore.Configuration {
    public sealed class RdbmsCollectionPersisterConfiguration<TCollection, TItem> : IPersisterConfiguration<TCollection>, ISupportValidation
        where TCollection : class
        where TItem : class {
        public IObjectReaderConfiguration<TItem> ContentReader { get; set; }
        public IChangesTrackerConfiguration<TCollection, TItem> ChangesTracker { get; set; }
        public IContentManagerConfiguration<TCollection, TItem> ContentManager { get; set; }

        #region IPersisterConfiguration`1 Members
        /// <summary>
        /// A null context is refused before any part is checked.
        /// </summary>
        public IPersister<TCollection> CreatePersister(IOverStoreContext currentContext) {
            if (currentContext == null)
                throw new System.ArgumentNullException("currentContext");
            // Missing parts are checked in the order reader, manager, tracker, and only the first
            // missing one is reported.
            if(this.ContentReader == null)
                throw new ConfigurationException("ContentReader is missing.", this);
            if(this.ContentManager == null)
                throw new ConfigurationException("ContentManager is missing.", this);
            if(this.ChangesTracker == null)
                throw new ConfigurationException("ChangesTracker is missing", this);
            // The parts are built in argument order, reader then tracker then manager, each from
            // the same context.
            return new RdbmsCollectionPersister<TCollection, TItem>(
                currentContext.PersistentServiceProvider,
                this.ContentReader.CreateObjectReader(currentContext),
                this.ChangesTracker.CreateCollectionChangesTracker(currentContext),
                this.ContentManager.CreateContentManager(currentContext));
        }
        #endregion
        #region ISupportValidation Members
        /// <summary>
        /// Unlike CreatePersister this does not throw: it records an error for each missing part,
        /// then chains ValidateToNestedResult for each of the three parts.
        /// </summary>
        public ValidationResult Validate() {
            return new ValidationResult(this)
                .AddError(ContentReader == null, "Content reader is missing")
                .AddError(ChangesTracker == null, "Changes tracker is missing")
                .AddError(ContentManager == null, "Content manager is null")
                .ValidateToNestedResult(ContentReader)
                .ValidateToNestedResult(ChangesTracker)
                .ValidateToNestedResult(ContentManager);
        }
        #endregion
    }
}
