/*
 * Converts between an instance and record data in both directions, with a registry passed to each
 * direction.
 */
namespace OverStore.Runtime.ObjectRepository.Mapping
{
    using PersistenceServiceProvider;
    using Storage;

    public interface IMapper<TInstance> : IRuntimeComponent
        where TInstance : class
    {
        IRecord GetObjectData(TInstance instance, IRegistry registry);
        void ApplyObjectData(TypedRecord data, TInstance result, IRegistry registry);
    }
}
