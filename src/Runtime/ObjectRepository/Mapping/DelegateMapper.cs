/*
 * Adapts two delegates to IMapper: one reads a named value from an instance, and the other writes
 * a typed record onto an instance. GetObjectData copies no values; it returns a record that calls
 * the getter delegate on each lookup, so each lookup sees the instance's state at the moment it
 * runs. Exceptions from either delegate are wrapped in a PersistingRuntimeException that names
 * TInstance.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.ObjectRepository.Mapping
{
  public sealed class DelegateMapper<TInstance> : IMapper<TInstance>
    where TInstance : class
  {
    private readonly Func<TInstance, string, IRegistry, object>
      _GetObjectDataFunction;

    private readonly Action<TypedRecord, TInstance, IRegistry>
      _ApplyObjectDataFunction;

    public DelegateMapper(
      Func<TInstance, string, IRegistry, object> getObjectDataFunction,
      Action<TypedRecord, TInstance, IRegistry> applyObjectData)
    {
      if (ReferenceEquals(getObjectDataFunction, null))
        throw new ArgumentNullException("getObjectDataFunction");
      _GetObjectDataFunction = getObjectDataFunction;
      if (ReferenceEquals(applyObjectData, null))
        throw new ArgumentNullException("applyObjectData");
      _ApplyObjectDataFunction = applyObjectData;
    }

    /// <summary>
    /// Record view over one instance and one registry; it holds the mapper so it can reach the
    /// private getter delegate.
    /// </summary>
    private class InternalRecord : Record
    {
      private readonly TInstance _Instance;
      private readonly DelegateMapper<TInstance> _Mapper;
      private readonly IRegistry _Registry;

      [DebuggerStepThrough]
      public InternalRecord(TInstance instance, DelegateMapper<TInstance> mapper,
         IRegistry registry)
      {
        _Instance = instance;
        _Mapper = mapper;
        _Registry = registry;
      }

      public override bool TryGetValue(string name, out object result)
      {
        try
        {
          result =
            _Mapper._GetObjectDataFunction.Invoke(_Instance, name, _Registry);
          // The getter signals an unknown name by returning Missing.Value, which becomes a false
          // result; any other value, including null, counts as found.
          if (ReferenceEquals(result, Missing.Value))
            return false;
          return true;
        }
        catch (Exception e)
        {
          // The original exception is kept as the inner exception; result needs no assignment here
          // because this path exits by throwing.
          throw new PersistingRuntimeException(
            string.Format(CultureInfo.InvariantCulture,
            "Mapping error: getting object data for instance of type {0} failed.",
             typeof(TInstance)), e);
        }
      }
    }

    public IRecord GetObjectData(TInstance instance,
      IRegistry registry)
    {
      return new InternalRecord(instance, this, registry);
    }

    public void ApplyObjectData(TypedRecord data, TInstance result,
      IRegistry registry)
    {
      try
      {
        _ApplyObjectDataFunction.Invoke(data, result, registry);
      }
      catch (Exception e)
      {
        throw new PersistingRuntimeException(
          string.Format(CultureInfo.InvariantCulture,
          "Mapping error: applying object data for instance of type {0} failed.",
           typeof(TInstance)), e);
      }
    }
  }
}
