using System;
using System.Diagnostics;

namespace OverStore.Runtime.Storage
{
  /// <summary>
  /// A base type for TypedRecords.
  /// </summary>
  public abstract class TypedRecordBase : TypedRecord
  {
    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Boolean GetBoolean(String name)
    {
      // Getters unbox with a direct cast, so the stored type must match exactly; a boxed Int64
      // read by GetInt32 throws InvalidCastException.
      return (Boolean)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Boolean? GetNullableBoolean(String name)
    {
      // A missing name yields null here, which casts to a null nullable rather than throwing.
      return (Boolean?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Byte GetByte(String name)
    {
      return (Byte)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Byte? GetNullableByte(String name)
    {
      return (Byte?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Byte[] GetArrayOfByte(String name)
    {
      // Array and string getters return null for a missing name instead of throwing.
      return (Byte[])GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Char GetChar(String name)
    {
      return (Char)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Char? GetNullableChar(String name)
    {
      return (Char?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override DateTime GetDateTime(String name)
    {
      return (DateTime)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override DateTime? GetNullableDateTime(String name)
    {
      return (DateTime?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Decimal GetDecimal(String name)
    {
      return (Decimal)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Decimal? GetNullableDecimal(String name)
    {
      return (Decimal?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Double GetDouble(String name)
    {
      return (Double)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Double? GetNullableDouble(String name)
    {
      return (Double?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Single GetSingle(String name)
    {
      return (Single)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Single? GetNullableSingle(String name)
    {
      return (Single?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Guid GetGuid(String name)
    {
      return (Guid)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Guid? GetNullableGuid(String name)
    {
      return (Guid?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Int32 GetInt32(String name)
    {
      // A missing name gives null, and unboxing null to a non-nullable value type throws
      // NullReferenceException.
      return (Int32)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Int32? GetNullableInt32(String name)
    {
      return (Int32?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Int64 GetInt64(String name)
    {
      return (Int64)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Int64? GetNullableInt64(String name)
    {
      return (Int64?)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// Cast underlining value to the specified type.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override String GetString(String name)
    {
      return (String)GetValue(name);
    }

    /// <summary>
    /// Gets a value associated with the specified key.
    /// </summary>
    /// <param name="name">A key receiving the value.</param>
    /// <returns>A value.</returns>
    public override Object GetValue(String name)
    {
      // A missing name and a stored null both give null; use ContainsName to tell them apart.
      Object result;
      TryGetValue(name, out result);
      return result;
    }

    /// <summary>
    /// Determines whether the record contains the specified key.
    /// </summary>
    /// <param name="name">A key to locate.</param>
    /// <returns>True if the record contains an element with the specified key.</returns>
    [DebuggerStepThrough]
    public override Boolean ContainsName(String name)
    {
      // Answers by running the full lookup, so any error from TryGetValue is thrown here too.
      Object value;
      return TryGetValue(name, out value);
    }
  }
}
