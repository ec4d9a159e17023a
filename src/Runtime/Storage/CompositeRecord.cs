using System;

namespace OverStore.Runtime.Storage
{
  /// <summary>
  /// Joins two records; the first record takes precedence for names present in both.
  /// </summary>
  public sealed class CompositeRecord : TypedRecordBase
  {
    private readonly TypedRecord _First;
    private readonly TypedRecord _Second;

    public CompositeRecord(TypedRecord first, TypedRecord second)
    {
      if (first == null)
        throw new ArgumentNullException("first");
      if (second == null)
        throw new ArgumentNullException("second");
      _First = first;
      _Second = second;
    }

    public override bool TryGetValue(string name, out object result)
    {
      return _First.TryGetValue(name, out result) || _Second.TryGetValue(name, out result);
    }
  }
}
