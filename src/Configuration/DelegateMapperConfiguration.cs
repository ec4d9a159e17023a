/*
 * Wraps two caller-supplied delegates into a DelegateMapper bound to the context's persistence
 * service provider: one reads a named value from an instance, the other applies a record to an
 * instance.
 */
using System;
using OverStore.Configuration.Mapping;
using OverStore.Exceptions;
using OverStore.Runtime.Mapping;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    public sealed class DelegateMapperConfiguration<TInstance>: IMapperConfiguration<TInstance>
        where TInstance:class
    {
        public Func<TInstance, string, IPersistenceServiceProvider, Object> GetObjectDataFunction { get; set; }
        public Action<IRecord, TInstance, IPersistenceServiceProvider> ApplyObjectDataFunction { get; set; }

        public IMapper<TInstance> CreateMapper(IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            // Both delegates are required, and a missing one is reported as a
            // ConfigurationException before any mapper is built.
            if (GetObjectDataFunction == null) throw new ConfigurationException("GetObjectDataFunction is missing.", this);
            if (ApplyObjectDataFunction == null) throw new ConfigurationException("ApplyObjectDataFunction is missing.", this);

            return new DelegateMapper<TInstance>(
                context.PersistentServiceProvider,
                GetObjectDataFunction,
                ApplyObjectDataFunction);
        }
    }
}
