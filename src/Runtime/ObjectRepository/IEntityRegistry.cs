/*
 * Repository with identifier-based access added: reading and assigning an instance's identifier,
 * and finding instances by identifier, by identifier with a record of data, or with an OrDefault
 * variant.
 */
namespace OverStore.Runtime.ObjectRepository
{
    using Storage;

    public interface IEntityRegistry<TInstance, TIdentifier> : IRepository<TInstance>
        where TInstance : class
    {
        TIdentifier GetIdentifier(TInstance instance);
        void PutNewIdentifier(TInstance instance, TIdentifier newIdentifier);
        TInstance GetInstanceOrDefault(TIdentifier identifier);

        TInstance GetInstance(TIdentifier identifier);

        TInstance GetInstance(TIdentifier identifier, TypedRecord data);
    }
}
