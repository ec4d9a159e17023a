using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.CollectionRepository.ChangesTracker;

/// <summary>
///   Interface that should be implemented by the changes tracker.
/// </summary>
/// <typeparam name = "TCollection">Type of collection.</typeparam>
/// <typeparam name = "TItem">Type of collection item.</typeparam>
public interface IChangesTracker<TCollection, TItem>
	: IRuntimeComponent
	where TCollection : class
	where TItem : class
{
	/// <summary>
	///   Registers an item in the repository.
	/// </summary>
	/// <param name = "collection">Collection where store the item.</param>
	/// <param name = "item">Item to register.</param>
	void RegisterItem(TCollection collection, TItem item);

	/// <summary>
	///   Gets all deleted items in the collection.
	/// </summary>
	/// <param name = "collection">Collection to work with.</param>
	/// <param name = "content">Current collection content.</param>
	/// <returns>Returns collection deleted items.</returns>
	IEnumerable<TItem> GetDeletedItems(TCollection collection, IEnumerable<TItem> content);

	/// <summary>
	///   Forgets registry data for the collection.
	/// </summary>
	/// <param name = "collection">Collection to work with.</param>
	void RejectChanges(TCollection collection);

	/// <summary>
	///   Attach the change tracker to the collection.
	/// </summary>
	/// <param name = "collection">Collection to attach.</param>
	/// <param name = "getContent">Function that should return all available loaded content in the collection.</param>
	/// <param name = "getDeletedItems">Function that should return all items stored in the storage which have not been loaded.</param>
	void Attach(TCollection collection, Func<TCollection, IEnumerable<TItem>> getContent, Func<TCollection, IEnumerable<TItem>> getDeletedItems);
}
