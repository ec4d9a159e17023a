/*
 * Returns a fresh generic-collection content manager configuration on each call;
 * Persister.ForCollection installs the same type by default.
 */
namespace OverStore.Configuration.Primitives
{
	using OverStore.Configuration.Repository.Persister.CollectionPersister.ContentManager;

	public static partial class New
	{
		public static class ContentManager
		{
			public static IContentManagerConfiguration<TCollection, TItem> ForGenericCollection<TCollection, TItem>()
				where TCollection : class
				where TItem : class
			{
				return new GenericContentManagerConfiguration<TCollection, TItem>();
			}
		}
	}
}
