/*
 * Contract for a configuration that prepares an OverStoreContextImplementation, given the context
 * and the repository configurations it will serve.
 */
namespace OverStore.Configuration.PersistenceServiceProvider
{
    using System.Collections.Generic;
    using Runtime.ObjectRepository;
    using Runtime.OverStoreContext;

    public interface IPersistenceServiceProviderConfiguration
    {
        void SetupContext(OverStoreContextImplementation context, IEnumerable<IComponentConfiguration<IRepositoryBase>> repositories);
        
    }
}
