using OverStore.Configuration.Repository.Persister.CollectionPersister;
using OverStore.Configuration.Repository.Persister.ObjectPersister;
using OverStore.Configuration.Repository.TypeResolver;
using OverStore.Runtime.Repository.CallbackManager;
using OverStore.Runtime.Repository.Persister;
using OverStore.Runtime.Repository.Persister.CollectionPersister;
using OverStore.Runtime.Repository.Persister.ObjectPersister;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.Persister
{
    /// <summary>
    /// Represents an interface for configuring a persister.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance that persister should handle</typeparam>
    public interface IPersisterConfiguration<TInstance> where TInstance : class
    {
        /// <summary>
        /// Creates a <see cref="IPersister{TInstance}"/> prepared for services by the specified context.
        /// </summary>
        /// <param name="currentContext">The context for which the persister should be created.</param>
        /// <returns>New instance of a <see cref="IPersister{TInstance}"/>.</returns>
        IPersister<TInstance> CreatePersister(IOverStoreContext currentContext);
    }
}
