/*
 * Treats any collection object as ICollection of the item type. FillCollection replaces the
 * collection's contents with the given items, and IterateCollection exposes the collection for
 * enumeration. Both methods throw ContentManagerException when the object does not implement that
 * interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager
{
    /// <summary>
    /// Exposes basic content provider. Content is provided as ICollection<T> interface.
    /// </summary>
    public sealed class GenericContentManager<TCollection, TItem> : IContentManager<TCollection, TItem>
        where TCollection : class
        where TItem : class
    {
        #region Fill Collection Members
        /// <summary>
        /// Clears collection. Then Add each object to collection using ICollection<T>.Add method.
        /// </summary>
        public void FillCollection(TCollection collection, IEnumerable<TItem> items)
        {
            // Asserts apply only in debug builds; in release a null collection reaches the cast
            // below and fails with ContentManagerException.
            Debug.Assert(collection != null, "Fill null collection.");
            Debug.Assert(items != null, "Fille collection with null items.");

            // A collection that only implements a non-generic or differently typed interface
            // yields null here and is rejected.
            var typedCollection = collection as ICollection<TItem>;
            if (typedCollection == null)
                throw new ContentManagerException(String.Format("Collection does not implement interface {0}.", typeof(ICollection<TItem>)));

            try
            {
                // Clearing first makes the fill a full replacement; if enumeration or Add fails
                // partway, the collection is left cleared or only partly filled.
                typedCollection.Clear();
                // A null items sequence in a release build throws here, after Clear, and is
                // wrapped below.
                foreach (TItem item in items)
                {
                    typedCollection.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including those from enumerating items, surfaces as
                // ContentManagerException with the original as inner exception.
                throw new ContentManagerException("Error during Fill Collection.", ex);
            }
        }
        #endregion

        #region Iterate Collection Members
        /// <summary>
        /// Iterates over elements of collection uisng ICollection<T>.GetEnumerator(). 
        /// </summary>
        public IEnumerable<TItem> IterateCollection(TCollection collection)
        {
            Debug.Assert(collection != null, "Iterate over null collection.");

            var typedCollection = collection as ICollection<TItem>;
            if (typedCollection == null)
                throw new ContentManagerException(String.Format("Collection does not implement interface {0}.", typeof(ICollection<TItem>)));


            // Returns the collection itself rather than a copy, so enumeration sees its live
            // contents.
            return typedCollection;

        }
        #endregion

    }
}
