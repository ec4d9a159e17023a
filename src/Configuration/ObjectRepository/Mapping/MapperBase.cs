using System;
using System.Globalization;
using System.Reflection;
using OverStore.Runtime;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.ObjectRepository.Mapping
{
  /// <summary>
  /// Base implementation of an mapper.
  /// </summary>
  public abstract class MapperBase<TInstance> : IMapper<TInstance>, IComponentConfiguration<IMapper<TInstance>>
    where TInstance : class
  {
    /// <summary>
    /// Passes every name to GetObjectDataCore on each read; nothing is cached between calls.
    /// </summary>
    private class InternalRecord : IRecord
    {
      private readonly TInstance Instance;
      private readonly IRegistry Registry;
      private readonly MapperBase<TInstance> Mapper;

      public InternalRecord(TInstance instance, MapperBase<TInstance> mapper, IRegistry registry)
      {
        Instance = instance;
        Mapper = mapper;
        Registry = registry;
      }

      public bool TryGetValue(string name, out object result)
      {
        try
        {
          result = Mapper.GetObjectDataCore(Instance, name, Registry);
          // Missing.Value tells a name the mapper does not provide apart from a genuine null
          // value.
          if (ReferenceEquals(result, Missing.Value))
            return false;
          else
            return true;
        }
        catch (Exception exc)
        {
          throw new PersistingRuntimeException(
            string.Format(CultureInfo.InvariantCulture, "Mapping Error: applying object data to the instance of type {0} failed.",
                          typeof (TInstance)), exc);
        }
      }
    }

    /// <summary>
    /// Override this method like example below to control which data to apply to object in scope of storage current operation.
    /// <code>
    /// protected override void ApplyObjectDataCore(TypedRecord data, TInstance result, IRegistry registry) 
    /// {
    ///   try 
    ///   {
    ///     if (data.ContainsName("Name"))
    ///       result.Name = data.GetString("Name");
    ///   } 
    ///   catch (Exception exc) 
    ///   {
    ///     throw new PersistingRuntimeException(
    ///       String.Format(CultureInfo.InvariantCulture, "Mapping Error: applying object data to the instance of type {0} failed.", typeof(TInstance)), exc);
    ///   }
    /// }
    /// </code>
    /// </summary>
    /// <param name="data">A dynamic data storage to get values from.</param>
    /// <param name="result">Reference to TInstance, that should be updated in the current data storage operation.</param>
    /// <param name="registry">An entity resolver.</param>
    protected abstract void ApplyObjectDataCore(TypedRecord data, TInstance result, IRegistry registry);

    /// <summary>
    /// Override this method like example below to control which name returns actual value for.
    /// Return Missing.Value if the instance has no value for the name.
    /// <code>
    /// protected override object GetObjectDataCore(TInstance instance, string name, IRegistry registry)
    /// {
    ///   switch (name) 
    ///   {
    ///     case "Name":
    ///       return instance.Name;
    ///     case "STATE":
    ///       return instance.State;
    ///   }
    /// 
    ///   return Missing.Value;
    /// }
    /// </code>
    /// </summary>
    /// <param name="instance">Object to convert.</param>
    /// <param name="name">Name to generate value for.</param>
    /// <param name="registry">An entity resolver.</param>
    /// <returns>Object value for the name or Missing.Value.</returns>
    protected abstract Object GetObjectDataCore(TInstance instance, String name, IRegistry registry);

    /// <summary>
    /// Returns dynamic object, wrapping the object, and returning provided names values for.
    /// </summary>
    /// <param name="instance">Instance to convert.</param>
    /// <param name="registry">An entity resolver.</param>
    /// <returns>Dynamic object, wrapping the object, and returning provided names values for.</returns>
    public IRecord GetObjectData(TInstance instance, IRegistry registry)
    {
      return new InternalRecord(instance, this, registry);
    }

    /// <summary>
    /// Populates a instance with data from the storage.
    /// </summary>
    /// <param name="data">Data storage provided by storage.</param>
    /// <param name="result">Instance to populated.</param>
    /// <param name="registry">An entity resolver.</param>
    public void ApplyObjectData(TypedRecord data, TInstance result, IRegistry registry)
    {
      try
      {
        ApplyObjectDataCore(data, result, registry);
      }
      catch (Exception exc)
      {
        // Any exception from the override is wrapped, so overrides that wrap their own errors end
        // up nested one level deeper.
        throw new PersistingRuntimeException(
          string.Format(CultureInfo.InvariantCulture,
            "Mapping Error: applying object data to the instance of type {0} failed.",
            typeof(TInstance)), 
          exc);
      }
    }

    /// <summary>
    /// Creates a copy of this mapper to use as the runtime component.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>The mapper copy.</returns>
    public IMapper<TInstance> CreateComponent(IOverStoreContext context)
    {
      // The clone is shallow, so reference fields of a derived mapper are shared between the
      // configuration and every component created from it.
      return (MapperBase<TInstance>)MemberwiseClone();
    }
  }
}
