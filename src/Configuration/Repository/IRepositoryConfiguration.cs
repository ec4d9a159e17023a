using OverStore.Configuration.Repository.AggregateSet;
using OverStore.Configuration.Repository.CallbackManager;
using OverStore.Configuration.Repository.DefferedLoader;
using OverStore.Configuration.Repository.Depot;
using OverStore.Configuration.Repository.Persister;
using OverStore.Configuration.Repository.TypeResolver;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Repository.AggregateSet;
using OverStore.Runtime.Repository.CallbackManager;
using OverStore.Runtime.Repository.DefferedLoader;
using OverStore.Runtime.Repository.Depot;
using OverStore.Runtime.Repository.Persister;
using OverStore.Runtime.Repository.Persister.CollectionPersister;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ChangesTracker;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager;
using OverStore.Runtime.Repository.Persister.ObjectPersister;
using OverStore.Runtime.Repository.Persister.ObjectPersister.CommandSet;
using OverStore.Runtime.Repository.TypeResolver;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository
{
    /// <summary>
    /// Represents a interface for configuring an repository.
    /// </summary>
    /// <typeparam name="TInstance">The type of instances that repository should handle.</typeparam>
    public interface IRepositoryConfiguration<TInstance> : IRepositoryConfigurationBase
        where TInstance : class
    {
        /// <summary>
        /// Creates a new instance of a <see cref="IRepository{TInstance}"/> prepared for services by configuration specified.
        /// </summary>
        /// <param name="currentContext">The context instance.</param>
        /// <returns>New instance of a <see cref="IRepository{TInstance}"/>.</returns>
        IRepository<TInstance> CreateObjectRepository(IOverStoreContext currentContext);
    }
}
