/*
 * A mapper element for a property that holds another persisted object. On save it stores the
 * referenced object's identifier, taken from that type's registry; on load it turns the identifier
 * back into an instance through the same registry. A null reference maps to null in both
 * directions.
 */
namespace OverStore.Configuration
{
	using OverStore.Configuration.Mapping;
	using OverStore.Runtime.PersistenceServiceProvider;
	using OverStore.Runtime.Storage;

	public class Reference<TInstance, TReference, TReferenceIdentifier> : MapperElement<TInstance> where TInstance : class where TReference : class
	{
		public Reference()
		{
		}

		public Reference(string name, OverStore.Runtime.Accessors.ITypedAccessor<TInstance, TReference> accessor) : base(name)
		{
			if (accessor == null) throw new System.ArgumentNullException("accessor");
			Accessor = accessor;
		}

		public override MapperElementUsage ElementUsage
		{
			get { return MapperElementUsage.ExtractData | MapperElementUsage.ApplyData; }
		}

		public OverStore.Runtime.Accessors.ITypedAccessor<TInstance, TReference> Accessor { get; set; }

		public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
		{
			var referenceInstance = Accessor.GetValue(instance);

			if (referenceInstance == null) return null;

			OverStore.Runtime.Repository.IRegistry<TReference, TReferenceIdentifier> registry = provider.GetRegistry<TReference, TReferenceIdentifier>();

			return registry.GetIdentifier(referenceInstance);
		}

		public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
		{
			object val;
			// A record with no column named Name leaves the property untouched, while a column
			// present with a null value clears it.
			if (!data.TryGetValue(Name, out val)) return;

			if (object.ReferenceEquals(val, null)) Accessor.SetValue(instance, null);
			else
			{
				OverStore.Runtime.Repository.IRegistry<TReference, TReferenceIdentifier> registry = provider.GetRegistry<TReference, TReferenceIdentifier>();
				// The stored value is cast to TReferenceIdentifier, so the record must hold
				// exactly that type. For example, an int identifier that arrives boxed as a long
				// throws InvalidCastException.
				Accessor.SetValue(instance, registry.GetInstance((TReferenceIdentifier)val));
			}
		}
	}
}
