/*
 * Declares an abstract two-way mapper: it turns an instance into a Record and fills an existing
 * instance from a TypedRecord, both through a registry.
 */
using OverStore.Runtime.Storage;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.Mapping
{
    public abstract class Mapper<TInstance> : IRuntimeComponent
          where TInstance : class
    {
        public abstract Record GetObjectData(TInstance instance,
            IRegistry registry);

        public abstract void ApplyObjectData(TypedRecord data,
            TInstance result, IRegistry registry);
    }
}
