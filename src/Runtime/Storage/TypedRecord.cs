/*
 * Declares, without implementing, reads of a named field as a fixed CLR type on top of Record's
 * name lookup. Value types come in pairs, a plain getter and a Nullable one, alongside an untyped
 * GetValue and a ContainsName test. What happens on a missing name or a mismatched type is left to
 * each subclass.
 */
using System;

namespace OverStore.Runtime.Storage
{
  /// <summary>
  /// Record whose values are read by name as typed values; the Nullable getters return nullable types.
  /// </summary>
  public abstract class TypedRecord : Record
  {
    public abstract Boolean GetBoolean(String name);

    public abstract Boolean? GetNullableBoolean(String name);

    public abstract Byte GetByte(String name);

    public abstract Byte? GetNullableByte(String name);

    /// <summary>
    /// Byte arrays and strings have no Nullable variant; as reference types they can already hold
    /// null.
    /// </summary>
    public abstract Byte[] GetArrayOfByte(String name);

    public abstract Char GetChar(String name);

    public abstract Char? GetNullableChar(String name);

    public abstract DateTime GetDateTime(String name);

    public abstract DateTime? GetNullableDateTime(String name);

    public abstract Decimal GetDecimal(String name);

    public abstract Decimal? GetNullableDecimal(String name);

    public abstract Double GetDouble(String name);

    public abstract Double? GetNullableDouble(String name);

    public abstract Single GetSingle(String name);

    public abstract Single? GetNullableSingle(String name);

    public abstract Guid GetGuid(String name);

    public abstract Guid? GetNullableGuid(String name);

    public abstract Int32 GetInt32(String name);

    public abstract Int32? GetNullableInt32(String name);

    public abstract Int64 GetInt64(String name);

    public abstract Int64? GetNullableInt64(String name);

    public abstract String GetString(String name);

    public abstract Object GetValue(String name);

    public abstract Boolean ContainsName(String name);
  }
}
