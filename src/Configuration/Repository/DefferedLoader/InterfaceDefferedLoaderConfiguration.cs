/*
 * Creates a deferred loader for instance types that implement IDefferedLoadingSupport and passes
 * it the context's persistence service provider.
 */
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.DefferedLoader;

namespace OverStore.Configuration.Repository.DefferedLoader
{
    public sealed class InterfaceDefferedLoaderConfiguration<TInstance, TIdentifier> : IComponentConfiguration<IDefferedLoader<TInstance>>
        where TInstance : class, IDefferedLoadingSupport
    {
        /// <summary>
        /// Explicit implementation, so CreateComponent can be reached only through the
        /// IComponentConfiguration interface.
        /// </summary>
        IDefferedLoader<TInstance> IComponentConfiguration<IDefferedLoader<TInstance>>.CreateComponent(IOverStoreContext currentContext)
        {
            return new InterfaceDefferedLoader<TInstance, TIdentifier>(currentContext.PersistenceServiceProvider);
        }
    }
}
