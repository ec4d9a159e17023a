namespace OverStore.Runtime.Storage
{
  /// <summary>
  /// A record with no fields, used where a command needs no parameters or a read finds no row.
  /// </summary>
  public sealed class EmptyTypedRecord : TypedRecordBase
  {
    /// <summary>
    /// Single shared instance; the constructor is private.
    /// </summary>
    public static readonly EmptyTypedRecord Value = new EmptyTypedRecord();

    private EmptyTypedRecord()
    {
    }

    public override bool TryGetValue(string name, out object result)
    {
      result = null;
      return false;
    }
  }
}
