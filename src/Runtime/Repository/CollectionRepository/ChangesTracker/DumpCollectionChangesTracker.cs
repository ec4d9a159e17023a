using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace OverStore.Runtime.Repository.CollectionRepository.ChangesTracker;

/// <summary>
///   Implements a changes tracker for dump-based collections.
/// </summary>
/// <typeparam name = "TCollection">Type of collection.</typeparam>
/// <typeparam name = "TItem">Type of item in the collection.</typeparam>
public sealed class DumpCollectionChangesTracker<TCollection, TItem>
    : IChangesTracker<TCollection, TItem>
    where TCollection : class
    where TItem : class
{
	/// <summary>
	///   Registers an item in the repository.
	/// </summary>
	/// <param name = "collection">Collection where store the item.</param>
	/// <param name = "item">Item to register.</param>
	public void RegisterItem(TCollection collection, TItem item)
	{
		// Each collection gets its own item set, keyed by reference so that items overriding
		// Equals are still told apart.
		if (!_CollectionRegistry.ContainsKey(collection))
			_CollectionRegistry.Add(collection, new Dictionary<TItem, int>(ReferenceEqualityComparer<TItem>.Instance));

		var collectionHash = _CollectionRegistry[collection];
		// Uses the indexer so that registering the same item twice leaves one entry and never
		// throws; the stored value is always zero and only the key matters.
		collectionHash[item] = 0;
	}

	/// <summary>
	///   Gets all deleted items in the collection.
	/// </summary>
	/// <param name = "collection">Collection to work with.</param>
	/// <param name = "content">Current collection content.</param>
	/// <returns>Returns collection deleted items.</returns>
	public IEnumerable<TItem> GetDeletedItems(TCollection collection, IEnumerable<TItem> content)
	{
		// Current content is indexed by reference; the same reference may stand in it twice.
		var innerContent = new HashSet<TItem>(content, ReferenceEqualityComparer<TItem>.Instance);

		// A collection that was never attached or registered yields no deleted items.
		if (_CollectionRegistry.TryGetValue(collection, out var collectionRegistry))
		{
			// An item is reported as deleted when it was registered but is absent from the current
			// content. For example, registered {a, b, c} with content {a, c} yields b.
			foreach (var item in collectionRegistry.Keys)
			{
				if (innerContent.Contains(item))
				{
					continue;
				}

				yield return item;
			}
		}
	}

	/// <summary>
	///   Forgets all stored data and registered items in the collection.
	/// </summary>
	/// <param name = "collection">Collection to work with.</param>
	public void RejectChanges(TCollection collection) => _CollectionRegistry.Remove(collection);

	/// <summary>
	///   Attach the change tracker to the collection.
	/// </summary>
	/// <param name = "collection">Collection to attach.</param>
	/// <param name = "getContent">Function that should return all available loaded content in the collection.</param>
	/// <param name = "getDeletedItems">Function that should return all items stored in the storage which has not been loaded.</param>
	public void Attach(TCollection collection, System.Func<TCollection, IEnumerable<TItem>> getContent, System.Func<TCollection, IEnumerable<TItem>> getDeletedItems)
	{
		// These asserts run only in debug builds; in release a null collection fails later, inside
		// the dictionary call.
		Debug.Assert((object)collection != null, "Attaching null collection.");
		Debug.Assert((object)getContent != null, "GetContent delegate is null.");
		Debug.Assert((object)getDeletedItems != null, "GetDeletedItems delegate is null.");

		// Attaching an already tracked collection rebuilds its registry from the content given now.
		if (!_CollectionRegistry.TryGetValue(collection, out var registryDictionary))
		{
			registryDictionary = new(ReferenceEqualityComparer<TItem>.Instance);
			_CollectionRegistry.Add(collection, registryDictionary);
		}

		registryDictionary.Clear();
		// Union by reference merges loaded and not yet loaded stored items without duplicates, so
		// the Add below cannot hit the same key twice.
		var contentElements = getContent(collection).Union(getDeletedItems(collection), ReferenceEqualityComparer<TItem>.Instance);

		foreach (var element in contentElements)
		{
			registryDictionary.Add(element, 0);
		}
	}

	/// <summary>
	/// Collections are keyed by reference, so two equal but distinct collection objects are tracked
	/// separately.
	/// </summary>
	private readonly Dictionary<TCollection, Dictionary<TItem, int>> _CollectionRegistry = new(ReferenceEqualityComparer<TCollection>.Instance);
}
