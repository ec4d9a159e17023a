using System;

namespace OverStore.Exceptions
{
  /// <summary>
  /// Describes a situation when some type is not supported for persisting
  /// I.e. it is not configured to be loaded or not configured to be saved.
  /// </summary>
  public sealed class TypePersistenceNotSupportedException : ArgumentException
  {
    /// <summary>
    /// The message is formatted before the null check runs, so a null type still reaches the
    /// ArgumentNullException rather than failing in formatting.
    /// </summary>
    public TypePersistenceNotSupportedException(Type type)
      : base(String.Format(System.Globalization.CultureInfo.InvariantCulture,"Type {0} cannot be persisted", type))
    {
      if(type == null) throw new ArgumentNullException("type");
      ErrorType = type;
    }

    public Type ErrorType { get; private set; }
  }
}
