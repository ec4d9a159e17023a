using System;
using System.Collections.Generic;
using System.Diagnostics;

using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager
{
	/// <summary>
	/// Is based on specified delegates which are called to perform tasks of content manager.
	/// </summary>
	/// <typeparam name="TCollection">The type of the collection that contain items.</typeparam>
	/// <typeparam name="TItem">The type of the items in specified collection.</typeparam>
	public sealed class DelegateContentManager<TCollection, TItem> : IContentManager<TCollection, TItem>
		where TCollection : class
		where TItem : class
	{
		#region Construstor

		/// <summary>
		/// Creates a DelegareContentManager based on delegates tha will actualy do the job.
		/// </summary>
		/// <param name="fillCollection">A fillCollection fuction to perform.</param>
		/// <param name="iterateCollection">A iterateCollection function to perform.</param>
		/// <param name="provider">A persistentProvider instance. This instance will be used in each function.</param>
		/// <exception cref="System.ArgumentNullException">One of the arguments is null.</exception>
		public DelegateContentManager(Action<TCollection, IEnumerable<TItem>, IPersistenceServiceProvider> fillCollection, Func<TCollection, IPersistenceServiceProvider, IEnumerable<TItem>> iterateCollection, IPersistenceServiceProvider provider)
		{
			// Each argument is checked before it is stored, so an exception leaves no partly built
			// manager behind.
			if (fillCollection == null) throw new ArgumentNullException("fillCollection");
			_FillCollectionDelegate = fillCollection;

			if (iterateCollection == null) throw new ArgumentNullException("iterateCollection");
			_IterateCollection = iterateCollection;

			if (provider == null) throw new ArgumentNullException("provider");
			// This provider is passed to every delegate call, so all fills and iterations run
			// against the same services.
			_Provider = provider;
		}


		#endregion



		#region Fields

		private readonly Action<TCollection, IEnumerable<TItem>, IPersistenceServiceProvider> _FillCollectionDelegate;
		private readonly Func<TCollection, IPersistenceServiceProvider, IEnumerable<TItem>> _IterateCollection;
		private readonly IPersistenceServiceProvider _Provider;

		#endregion


		#region IContentManager Methods

		/// <summary>
		/// Fills the specified collection with items.
		/// Executes appropriate delegate specified at construction.
		/// </summary>
		/// <param name="collection">The collection to fill.</param>
		/// <param name="items">The collection of items to fill with.</param>
		/// <exception cref="OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager.ContentManagerException">Error occured during IContentManager method execution.</exception>
		public void FillCollection(TCollection collection, IEnumerable<TItem> items)
		{
			Debug.Assert(collection != null, "Fill null collection.");
			Debug.Assert(items != null, "Fille collection with null items.");

			// Any exception from the delegate is wrapped in ContentManagerException, keeping the
			// original as the inner exception, so callers only have to catch the one type.
			try
			{
				_FillCollectionDelegate(collection, items, _Provider);
			}
			catch (Exception ex)
			{
				throw new ContentManagerException("Error occured during fill collection.", ex);
			}
		}


		/// <summary>
		/// Iterates over the specified collection.
		/// Executes appropriate delegate specified at construction.
		/// </summary>
		/// <param name="collection">The collection to iterate over.</param>
		/// <returns>The IEnumerable that will iterate over collection items.</returns>
		/// <exception cref="OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager.ContentManagerException">Error occured during IContentManager method execution.</exception>
		public IEnumerable<TItem> IterateCollection(TCollection collection)
		{
			Debug.Assert(collection != null, "Iterate over null collection.");

			// Only errors raised while the delegate runs are wrapped; a lazy sequence that fails
			// later during enumeration throws its own exception unwrapped.
			try
			{
				return _IterateCollection(collection, _Provider);
			}
			catch (Exception ex)
			{
				throw new ContentManagerException("Error occured during start iteration of collection.", ex);
			}
		}
	
		#endregion
	}
}
