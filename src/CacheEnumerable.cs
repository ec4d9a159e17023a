using System.Collections;
using System.Collections.Generic;

namespace OverStore {

  /// <summary>Bi-directional, buffered <see cref="IEnumerable{T}"/>.</summary>
  public class CacheEnumerable<T> : IEnumerable<T>, System.IDisposable {

    #region " Fields "

    private IEnumerable<T> _SourceEnumerable;
    private IEnumerator<T> _SourceEnumerator;
    private bool _SourceEnumeratorFullyFetched;
    private bool _Disposed;
    private readonly List<T> _Cache = new List<T>();

    #endregion " Fields "

    #region " Constructor "

    /// <summary>Initializes a new instance of the <see cref="CacheEnumerable{T}"/> class.</summary>
    /// <param name="sourceEnumerable">The source enumerable.</param>
    public CacheEnumerable(IEnumerable<T> sourceEnumerable) {
      if (object.ReferenceEquals(sourceEnumerable, null))
        throw new System.ArgumentNullException("sourceEnumerable");
      _SourceEnumerable = sourceEnumerable;
    }

    #endregion " Constructor "

    #region " IEnumerable<T> implementations "

    /// <summary>Returns an enumerator that iterates through the collection.</summary>
    /// <returns>
    /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
    /// </returns>
    public IEnumerator<T> GetEnumerator() {
      if (_Disposed)
        throw new System.ObjectDisposedException(this.ToString());

      // With every item already cached, a plain list enumerator is returned and the source is
      // never touched again.
      if (_SourceEnumeratorFullyFetched)
        return _Cache.GetEnumerator();
      return new CacheEnumerator(this);
    }

    #endregion " IEnumerable<T> implementations "

    #region " IEnumerable implementations "

    /// <summary>Returns an enumerator that iterates through a collection.</summary>
    /// <returns>
    /// An <see cref="IEnumerator"/> object that can be used to iterate through the collection.
    /// </returns>
    IEnumerator IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }

    #endregion " IEnumerable implementations "

    #region " IDisposable Methods "

    /// <summary>Releases resources</summary>
    public void Dispose() {
      // Repeat calls return early, so the source and its enumerator are disposed at most once.
      if (_Disposed)
        return;
      _Disposed = true;

      if (_SourceEnumerator != null)
        _SourceEnumerator.Dispose();
      System.IDisposable disposableSource = _SourceEnumerable as System.IDisposable;
      if (disposableSource != null)
        disposableSource.Dispose();

      _SourceEnumerator = null;
      _SourceEnumerable = null;
    }

    #endregion " IDisposable Methods "

    #region " CacheEnumerator "

    /// <summary>Bi-directional enumerator for <see cref="CacheEnumerable{T}"/>.</summary>
    private class CacheEnumerator : IEnumerator<T> {

      #region " Fields "

      private readonly CacheEnumerable<T> _Enumerable;
      /// <summary>
      /// -1 marks the position before the first element.
      /// </summary>
      private int _CacheIndex = -1;

      #endregion " Fields "

      #region " Constructors "

      /// <summary>Initializes a new instance of the <see cref="CacheEnumerator"/> class.</summary>
      /// <param name="cacheEnumerable">The cache enumerable.</param>
      public CacheEnumerator(CacheEnumerable<T> cacheEnumerable) {
        _Enumerable = cacheEnumerable;
      }

      #endregion " Constructors "

      #region " IEnumerator<T> Properties "

      /// <summary>Gets the current element in the collection.</summary>
      /// <returns>
      /// The current element in the collection.
      /// </returns>
      /// <exception cref="System.InvalidOperationException">
      /// <br />- The enumerator is positioned before the first element of the collection.
      /// <br />- OR The enumerator is positioned after the last element of the collection.
      /// </exception>
      public T Current {
        get {
          if (_CacheIndex == -1)
            throw new System.InvalidOperationException("The enumerator is positioned before the first element.");
          // The cache may have grown through another reader, so the bound is checked against the
          // current Count, not a stored one.
          if (_CacheIndex < _Enumerable._Cache.Count)
            return _Enumerable._Cache[_CacheIndex];
          throw new System.InvalidOperationException("The enumerator is positioned after the last element.");
        }
      }

      #endregion " IEnumerator<T> Properties "

      #region " IEnumerator Properties "

      /// <summary>Gets the current element in the collection.</summary>
      /// <returns>
      /// The current element in the collection.
      /// </returns>
      /// <exception cref="System.InvalidOperationException">
      /// <br />- The enumerator is positioned before the first element of the collection.
      /// <br />- OR The enumerator is positioned after the last element of the collection.
      /// </exception>
      object IEnumerator.Current {
        get { return Current; }
      }

      #endregion " IEnumerator Properties "

      #region " IEnumerator<T> & IEnumerator Methods "

      /// <summary>Releases unmanaged resources.</summary>
      public void Dispose() {
      }

      /// <summary>Advances the enumerator to the next element of the collection.</summary>
      /// <returns>
      ///   <see langword="true"/> if the enumerator was successfully advanced to the next element; <see langword="false"/> if the enumerator has passed the end of the collection.
      /// </returns>
      public bool MoveNext() {
        // The index advances even when MoveNext returns false, so afterwards Current throws the
        // after-last error. With 3 items cached, calls one to three return cached items at index 0
        // to 2, and the fourth call reads the source.
        _CacheIndex++;
        // If count exceeds cache it goes
        // into live enumeration mode.
        if (_CacheIndex < _Enumerable._Cache.Count)
          return true;
        
        // Already at end of the data?
        if (_Enumerable._SourceEnumeratorFullyFetched)
          return false;

        // Get a new live enumerator
        // if there isn't one already.
        if (_Enumerable._SourceEnumerator == null)
          _Enumerable._SourceEnumerator = _Enumerable._SourceEnumerable.GetEnumerator();
        // When no more objects left
        // then dispose of enumerator.
        if (!_Enumerable._SourceEnumerator.MoveNext()) {
          // Once the source runs out, its enumerator and the source itself are released and
          // dropped. All later reads are then served from _Cache alone.
          _Enumerable._SourceEnumerator.Dispose();
          _Enumerable._SourceEnumerator = null;
          if (_Enumerable._SourceEnumerable is System.IDisposable)
            (_Enumerable._SourceEnumerable as System.IDisposable).Dispose();
          _Enumerable._SourceEnumerable = null;
          // This flag must be set whenever _SourceEnumerable is nulled. It makes the check above
          // return false before GetEnumerator could be called on null.
          _Enumerable._SourceEnumeratorFullyFetched = true;
          return false;
        }

        // Add it to our cache so we can
        // move backwards later on if we wish to.
        _Enumerable._Cache.Add(_Enumerable._SourceEnumerator.Current);
        // The cache is shared by every CacheEnumerator of this instance, so an item read live by
        // one reader is replayed from _Cache by the others.
        return true;
      }

      /// <summary>Resets the enumerator to the default position</summary>
      public void Reset() {
        // Only the position is rewound; later MoveNext calls replay cached items before reading
        // the source again.
        _CacheIndex = -1;
      }

      #endregion " IEnumerator<T> & IEnumerator Methods "

    }

    #endregion " CacheEnumerator "

  }

}
