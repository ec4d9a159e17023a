using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.CollectionRepository.DeletedItemsRetriever;

/// <summary>
///   Interface that should be used to provide deleted items.
/// </summary>
/// <typeparam name = "TCollection">Type of collection.</typeparam>
/// <typeparam name = "TItem">Type of collection item.</typeparam>
public interface IDeletedItemsRetriever<TCollection, TItem>
	: IRuntimeComponent
	where TCollection : class
	where TItem : class
{
	/// <summary>
	///   Gets deleted items.
	/// </summary>
	/// <param name = "collection">Related collection.</param>
	/// <param name = "getContent">Delegate that is used to get content in the collection.</param>
	/// <param name = "getStorageContent">Delegate that is used to get content in the database.</param>
	/// <returns>Returns collection items which are persisted in the storage, but are not available in the collection.</returns>
	IEnumerable<TItem> GetDeletedItems(TCollection collection, Func<TCollection, IEnumerable<TItem>> getContent, Func<TCollection, IEnumerable<TItem>> getStorageContent);
}
