/*
 * An apply-only mapper element that takes the record field carrying its own name and hands that
 * value to the instance's registry as the instance's new identifier.
 */
using OverStore.Runtime.Mapping;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Storage;
using System;

namespace OverStore.Configuration.Mapping.Elements
{
    public class UpdateIdentifier<TInstance, TIdentifier>: MapperElement<TInstance>
         where TInstance : class
    {
        public UpdateIdentifier(string name): base(name)
        {
        }

        public override MapperElementUsage ElementUsage
        {
            get { return MapperElementUsage.ApplyData; }
        }

        #region Overrides ...

        public override object GetValue(TInstance instance, IPersistenceServiceProvider provider)
        {
            // This element only applies data, so reading a value from an instance is not
            // supported.
            throw new NotSupportedException();
        }

        public override void ApplyValue(TInstance instance, IRecord data, IPersistenceServiceProvider provider)
        {
            // The registry is fetched before the record is checked, even when the field turns out
            // to be absent.
            IRegistry<TInstance, TIdentifier> registry = provider.GetRegistry<TInstance, TIdentifier>();

            object value;
            // If the field is absent, the identifier stays unchanged.
            if (!data.TryGetValue(Name, out value))
                return;

            // Unboxing needs the exact type, so a boxed long with TIdentifier int throws
            // InvalidCastException.
            TIdentifier identifier = (TIdentifier)value;
            registry.UpdateIdentifier(instance, identifier);
        }

        #endregion
    }
}
