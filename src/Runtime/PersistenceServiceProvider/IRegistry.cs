/*
 * Declares the two-way mapping between instances and identifiers: finding an instance's
 * identifier, assigning a new one, and looking an instance up by identifier, with a separate
 * OrDefault form.
 */
namespace OverStore.Runtime.PersistenceServiceProvider
{
    public interface IRegistry
    {
        TIdentifier GetIdentifier<TInstance, TIdentifier>(TInstance instance) where TInstance : class; 

        void PutNewIdentifier<TInstance, TIdentifier>(TInstance instance, TIdentifier newIdentifier) where TInstance : class;

        TInstance GetInstance<TInstance, TIdentifier>(TIdentifier identifier) where TInstance : class;

        TInstance GetInstanceOrDefault<TInstance, TIdentifier>(TIdentifier identifier) where TInstance : class;
    }
}
