/*
 * Creates repository configurations: a storage object reader, a persistent repository for objects
 * with the default object persister, and one for collections with int identifiers and the dummy
 * depot.
 */
namespace OverStore.Configuration.Primitives
{
	using OverStore.Configuration.ObjectReader;
	using OverStore.Configuration.Repository.Persister.ObjectPersister;
	using OverStore.Exceptions;
	using OverStore.Runtime.Accessors;

	public static partial class New
	{
		public static class Repository
		{
			public static StorageObjectReaderConfiguration<TItem, TItemIdentifier> Reader<TItem, TItemIdentifier>() where TItem : class
			{
				return new StorageObjectReaderConfiguration<TItem, TItemIdentifier>();
			}

			public static PersistentRepositoryConfiguration<TInstance, TIdentifier> ForObject<TInstance, TIdentifier>() where TInstance : class
			{
				// The persister comes from Persister.ForObject, so the dummy changes tracker is
				// preset; Depot is left unset.
				return new PersistentRepositoryConfiguration<TInstance, TIdentifier>
				       	{
				       		Persister = Persister.ForObject<TInstance>()
				       	};
			}

			public static PersistentRepositoryConfiguration<TCollection, int> ForCollection<TCollection>() where TCollection : class
			{
				// Only Depot is set here; Persister is left unset.
				return new PersistentRepositoryConfiguration<TCollection, int>
				       	{
				       		Depot = DummyDepotConfiguration<TCollection>.Value,
				       	};
			}
		}
	}
}
