using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.ObjectRepository.Mapping
{
  /// <summary>
  /// A Mapper based on reflection.
  /// </summary>
  public sealed class ReflectionMapper<TInstance> : IMapper<TInstance>
    where TInstance : class
  {
    /// <summary>
    /// Record view of an instance that reads property values lazily by name and never copies them.
    /// </summary>
    private class ReflectionRecord : TypedRecordBase
    {
      private readonly TInstance _Instance;
      private readonly ReflectionMapper<TInstance> _Mapper;

      public ReflectionRecord(TInstance instance, ReflectionMapper<TInstance> mapper)
      {
        Debug.Assert(instance != null, "instance != null");
        Debug.Assert(mapper != null, "mapper != null");

        _Instance = instance;
        _Mapper = mapper;
      }

      public override bool TryGetValue(string name, out object result)
      {
        // Names match property names ignoring case, so a "NAME" column finds a Name property.
        var property = _Mapper.Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(name, p.Name));
        if (property != null)
        {
          try
          {
            result = property.GetValue(_Instance, null);
            return true;
          }
          catch (Exception exc)
          {
            // Getter exceptions are wrapped; a missing name gives false instead of throwing.
            throw new PersistingRuntimeException(
              String.Format(CultureInfo.InvariantCulture, "Mapping error: getting data of the instance of type {0} failed.",
              typeof(TInstance)), exc);
          }
        }
        else
        {
          result = null;
          return false;
        }
      }
    }

    /// <summary>
    /// Creates a new object of this type.
    /// </summary>
    public ReflectionMapper()
    {
    }

    IEnumerable<PropertyInfo> _Properties;
    IEnumerable<PropertyInfo> Properties
    {
      get
      {
        // Computed on first use and cached per mapper; only read-write properties of simple types
        // take part, so collection and entity properties are skipped.
        return _Properties ??
          (_Properties = typeof(TInstance)
            .GetProperties()
            .Where(p => p.CanRead && p.CanWrite)
            .Where(p => p.PropertyType == typeof(string) || p.PropertyType == typeof(Guid) || p.PropertyType.IsEnum ||
              IsNullableType(p.PropertyType) || typeof(IConvertible).IsAssignableFrom(p.PropertyType))
            .ToList());
      }
    }

    private static bool IsNullableType(Type type)
    {
      if (type == null)
        throw new ArgumentNullException("type");

      // Only closed Nullable<T> types count; for example int? returns true and int returns false.
      return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
    }

    /// <summary>
    /// Returns dynamic object, wrapping the object, that have property names compatible
    /// with database table field names.
    /// </summary>
    /// <param name="instance">Object to convert.</param>
    /// <param name="registry">Registry.</param>
    /// <returns>Record containing data.</returns>
    public IRecord GetObjectData(TInstance instance, IRegistry registry)
    {
      // The instance is not checked here; a null instance fails the debug assertion in
      // ReflectionRecord.
      return new ReflectionRecord(instance, this);
    }

    /// <summary>
    /// Updates object, passed as the second parameter, from the stored data, passed as the first parameter.
    /// </summary>
    /// <param name="data">Data to apply.</param>
    /// <param name="result">Resulting object.</param>
    /// <param name="registry">Registry.</param>
    public void ApplyObjectData(TypedRecord data, TInstance result, IRegistry registry)
    {
      try
      {
        foreach (var property in Properties)
        {
          object value;
          // Properties missing from the record keep their current values, so a partial record
          // updates only the fields it carries.
          if (data.TryGetValue(property.Name, out value))
            property.SetValue(result, value, null);
        }
      }
      catch (Exception exc)
      {
        throw new PersistingRuntimeException(
          String.Format(
            CultureInfo.InvariantCulture,
            "Mapping error: applying object data to the instance of type {0} failed.", typeof(TInstance)),
          exc);
      }
    }
  }
}
