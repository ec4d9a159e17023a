/*
 * Creates persister configurations with defaults filled in. Object persisters get the dummy
 * changes tracker; collection persisters get the generic content manager and the dummy collection
 * changes tracker. Concrete types are returned so callers can set the remaining properties.
 */
namespace OverStore.Configuration.Primitives
{
	using OverStore.Configuration.Repository.Persister.CollectionPersister;
	using OverStore.Configuration.Repository.Persister.CollectionPersister.ContentManager;
	using OverStore.Configuration.Repository.Persister.ObjectPersister;

	public static partial class New
	{
		public static class Persister
		{
			
			public static RdbmsObjectPersisterConfiguration<TInstance> ForObject<TInstance>() where TInstance : class
			{
				// Repository.ForObject calls this method, so its repositories inherit the same
				// tracker default.
				return new RdbmsObjectPersisterConfiguration<TInstance>
				       	{
				       		ChangesTracker = DummyChangesTrackerConfiguration<TInstance>.Value
				       	};
			}

			public static RdbmsCollectionPersisterConfiguration<TCollection, TItem> ForCollection<TCollection, TItem>()
				where TCollection : class
				where TItem : class
			{
				return new RdbmsCollectionPersisterConfiguration<TCollection, TItem>
				       	{
				       		ContentManager = new GenericContentManagerConfiguration<TCollection, TItem>(),
				       		ChangesTracker = DummyCollectionChangesTrackerConfiguration<TCollection, TItem>.Value
				       	};
			}
		}
	}
}
