using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Runtime.Mapping;

namespace OverStore.Configuration.Mapping;

/// <summary>
///   Mapper base.
/// </summary>
/// <typeparam name = "TInstance">Instance type.</typeparam>
public abstract class MapperBase<TInstance>
	: Mapper<TInstance>
	, IComponentConfiguration<Mapper<TInstance>>
	where TInstance : class
{
	/// <summary>
	///   Applies data to the object instance.
	/// </summary>
	/// <param name = "data">Output data.</param>
	/// <param name = "result">Result object.</param>
	/// <param name = "provider">Object provider.</param>
	protected abstract void ApplyObjectDataCore(TypedRecord data, TInstance result, IPersistenceServiceProvider provider);

	/// <summary>
	///   Extracts the named value from object instance.
	/// </summary>
	/// <param name = "instance">Instance to work with.</param>
	/// <param name = "name">Name of the value.</param>
	/// <param name = "provider">Object provider.</param>
	/// <returns>Returns the value, or <see cref = "Missing.Value" /> if there is no such value.</returns>
	protected abstract object GetObjectDataCore(TInstance instance, string name, IPersistenceServiceProvider provider);

	/// <summary>
	///   Initializes a new instance of the <see cref = "MapperBase{TInstance}" /> class.
	/// </summary>
	protected MapperBase()
	{
	}

	/// <summary>
	///   Gets the object data.
	/// </summary>
	/// <param name = "instance">Instance to work with.</param>
	/// <param name = "provider">Object provider.</param>
	/// <returns>The new object data.</returns>
	public override Record GetObjectData(TInstance instance, IPersistenceServiceProvider provider)
	{
		// The record reads values lazily through GetObjectDataCore each time it is asked, instead
		// of copying them at this point.
		return new InternalRecord(instance, this, provider);
	}

	/// <summary>
	///   Applies the object data to the instance.
	/// </summary>
	/// <param name = "data">Object data.</param>
	/// <param name = "result">Instance to work with.</param>
	/// <param name = "provider">Object provider.</param>
	public override void ApplyObjectData(TypedRecord data, TInstance result, IPersistenceServiceProvider provider)
	{
		// Any failure in the derived mapping is wrapped so that callers see one exception type
		// naming the instance type.
		try
		{
			ApplyObjectDataCore(data, result, provider);
			return;
		}
		catch (Exception ex)
		{
			throw new PersistingRuntimeException(string.Format(CultureInfo.InvariantCulture, "Mapping Error: applying object data to the instance of type {0} failed.", typeof(TInstance)), ex);
		}
	}

	/// <summary>
	///   Creates a new instance of this component.
	/// </summary>
	/// <param name = "context">Related OverStore context.</param>
	/// <returns>The new instance.</returns>
	public Mapper<TInstance> CreateComponent(IOverStoreContext context)
	{
		// A shallow copy: each component gets its own mapper object, but reference fields are
		// shared with this configuration.
		return (MapperBase<TInstance>)MemberwiseClone();
	}

	private class InternalRecord : Record
	{
		private readonly TInstance Instance;
		private readonly IPersistenceServiceProvider Provider;
		private readonly MapperBase<TInstance> Mapper;

		public InternalRecord(TInstance instance, MapperBase<TInstance> mapper, IPersistenceServiceProvider provider)
		{
			Instance = instance;
			Mapper = mapper;
			Provider = provider;
		}

		public override bool TryGetValue(string name, out object result)
		{
			try
			{
				result = Mapper.GetObjectDataCore(Instance, name, Provider);
				// Missing.Value is the sentinel for an unknown name, so it turns into a false
				// result instead of being returned as data.
				return !ReferenceEquals(result, Missing.Value);
			}
			catch (Exception ex)
			{
				// The message reuses the wording for applying data even though this path reads
				// data from the instance.
				throw new PersistingRuntimeException(string.Format(CultureInfo.InvariantCulture, "Mapping Error: applying object data to the instance of type {0} failed.", typeof(TInstance)), ex);
			}
		}
	}
}
