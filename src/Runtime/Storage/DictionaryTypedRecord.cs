using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Storage
{
  /// <summary>
  /// Typed record over a dictionary of values.
  /// </summary>
  public sealed class DictionaryTypedRecord : TypedRecordBase
  {
    private readonly IDictionary<string, object> _Values;

    /// <summary>
    /// The given dictionary is used as is, not copied, so its own comparer decides case
    /// sensitivity.
    /// </summary>
    public DictionaryTypedRecord(IDictionary<string, object> values)
    {
      if (values == null)
        throw new ArgumentNullException("values");
      _Values = values;
    }

    public override bool TryGetValue(string name, out object result)
    {
      return _Values.TryGetValue(name, out result);
    }
  }
}
