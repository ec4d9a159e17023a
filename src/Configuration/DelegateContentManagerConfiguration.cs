/*
 * Turns two caller-supplied delegates into a runtime content manager: FillCollectionAction puts
 * items into a collection and IterateCollectionFunction reads them back, and each also receives
 * the persistence service provider. Validate reports missing delegates ahead of time, while
 * CreateContentManager rejects them when the manager is created.
 */
namespace OverStore.Configuration
{
	using System;
	using System.Collections.Generic;
	using Exceptions;
	using OverStore.Configuration.Repository.Persister.CollectionPersister.ContentManager;
	using OverStore.Configuration.Validation;
	using Runtime.OverStoreContext;
	using Runtime.PersistenceServiceProvider;
	using Runtime.Repository.Persister.CollectionPersister.ContentManager;

	public sealed class DelegateContentManagerConfiguration<TCollection, TItem> :
		IContentManagerConfiguration<TCollection, TItem>,
		ISupportValidation
		where TCollection : class
		where TItem : class
	{
		public Action<TCollection, IEnumerable<TItem>, IPersistenceServiceProvider> FillCollectionAction { get; set; }
		public Func<TCollection, IPersistenceServiceProvider, IEnumerable<TItem>> IterateCollectionFunction { get; set; }

		public IContentManager<TCollection, TItem> CreateContentManager(IOverStoreContext currentContext)
		{
			// The checks run in order (context, then fill, then iterate), so when both delegates
			// are missing only the fill error is thrown. The provider passed on is the one the
			// context holds at this call.
			if (currentContext == null) throw new ArgumentNullException("currentContext");
			if (FillCollectionAction == null)
				throw new ConfigurationException("FillCollection action is missing.", this, false);
			if (IterateCollectionFunction == null)
				throw new ConfigurationException("IterateCollection action is missing.", this, false);
			return
				new DelegateContentManager<TCollection, TItem>(FillCollectionAction, IterateCollectionFunction,
				                                               currentContext.PersistentServiceProvider);
		}

		public ValidationResult Validate()
		{
			// Both checks are chained onto one result, so a configuration missing both delegates
			// reports two errors here.
			return new ValidationResult(this).AddError(FillCollectionAction == null, "Fill collection delegate is missing.")
				.AddError(IterateCollectionFunction == null, "Iterate collection delegate is missing.");
		}
	}
}
