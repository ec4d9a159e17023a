using System.Collections.Generic;

namespace OverStore.Runtime.Repository.CollectionRepository.ContentManager;

/// <summary>
///   Content manager for the collection repository.
/// </summary>
/// <typeparam name = "TCollection">Type of collection.</typeparam>
/// <typeparam name = "TItem">Type of collection item.</typeparam>
public interface IContentManager<TCollection, TItem>
	: IRuntimeComponent
	where TCollection : class
	where TItem : class
{
	/// <summary>
	///   Replaces collection items with the specified ones.
	/// </summary>
	/// <param name = "collection">The collection to fill.</param>
	/// <param name = "items">Items to fill collection.</param>
	void FillCollection(TCollection collection, IEnumerable<TItem> items);

	/// <summary>
	///   Iterates the collection.
	/// </summary>
	/// <param name = "collection">The collection to iterate.</param>
	/// <returns>
	///   Returns an enumeration for the collection.
	/// </returns>
	IEnumerable<TItem> IterateCollection(TCollection collection);
}
