using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace OverStore.Runtime.Storage
{
  /// <summary>
  /// Rows of a command's data reader. Nothing runs until the result is enumerated, and each
  /// enumeration opens the command again.
  /// </summary>
  public sealed class ReadResult : IEnumerable<TypedRecord>
  {
    private readonly Func<DataCommandContainer> _OpenCommand;

    public ReadResult(Func<DataCommandContainer> openCommand)
    {
      if (openCommand == null)
        throw new ArgumentNullException("openCommand");
      _OpenCommand = openCommand;
    }

    public IEnumerator<TypedRecord> GetEnumerator()
    {
      return new Enumerator(_OpenCommand);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Yields one record per row, names case-insensitive and DBNull as null. The container is
    /// disposed at the end of data, on error and on Dispose; a reader closed by the storage ends
    /// the enumeration.
    /// </summary>
    private sealed class Enumerator : IEnumerator<TypedRecord>
    {
      private readonly Func<DataCommandContainer> _OpenCommand;
      private DataCommandContainer _Container;
      private TypedRecord _Current;
      private bool _Finished;

      public Enumerator(Func<DataCommandContainer> openCommand)
      {
        _OpenCommand = openCommand;
      }

      public TypedRecord Current
      {
        get { return _Current; }
      }

      object IEnumerator.Current
      {
        get { return _Current; }
      }

      public bool MoveNext()
      {
        if (_Finished)
          return false;
        try
        {
          if (_Container == null)
            _Container = _OpenCommand();
          var reader = _Container.DataReader;
          if (!reader.IsClosed && reader.Read())
          {
            _Current = new DictionaryTypedRecord(Enumerable.Range(0, reader.FieldCount)
              .ToDictionary(idx => reader.GetName(idx),
                            idx => DBNull.Value.Equals(reader.GetValue(idx)) ? null : reader.GetValue(idx),
                            StringComparer.OrdinalIgnoreCase));
            return true;
          }
        }
        catch (PersistingRuntimeException)
        {
          Dispose();
          throw;
        }
        catch (Exception ex)
        {
          Dispose();
          throw new PersistingRuntimeException("Ado.Net reader error: reading data failed.", ex);
        }
        Dispose();
        return false;
      }

      public void Reset()
      {
        throw new NotSupportedException();
      }

      public void Dispose()
      {
        _Finished = true;
        _Current = null;
        if (_Container != null)
        {
          var container = _Container;
          _Container = null;
          container.Dispose();
        }
      }
    }
  }
}
