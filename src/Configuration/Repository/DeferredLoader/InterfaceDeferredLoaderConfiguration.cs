/*
 * Creates a deferred loader for types that implement IDeferredLoadingSupport, wiring it to the
 * current context's persistence service provider and data storage. CreateComponent is an explicit
 * interface implementation, so it can be reached only through IComponentConfiguration.
 */
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.DeferredLoader;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Repository.DeferredLoader
{
	public sealed class InterfaceDeferredLoaderConfiguration<TInstance, TIdentifier> : IComponentConfiguration<IDeferredLoader<TInstance>>
		where TInstance : class, IDeferredLoadingSupport
	{
		#region IMPL - IDeferredLoaderConfiguration<TInstance> - CreateDeferredLoader
		IDeferredLoader<TInstance> IComponentConfiguration<IDeferredLoader<TInstance>>.CreateComponent ( IOverStoreContext currentContext )
		{
			return new InterfaceDeferredLoader<TInstance, TIdentifier> ( currentContext.PersistenceServiceProvider, currentContext.DataStorage );
		}
		#endregion
	}
}
