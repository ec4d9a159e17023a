using OverStore.Configuration.Repository.Persister;
using OverStore.Runtime.Repository.CallbackManager;
using OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.CallbackManager
{
    /// <summary>
    /// Represents an interface for configuring a object callback manager.
    /// </summary>
    /// <typeparam name="TInstance">The type of instances that callback manager should handle.</typeparam>
    public interface ICallbackManagerConfiguration<TInstance> where TInstance : class
    {
        /// <summary>
        /// Creates an instance of this manager, which is suitable for the specified context.
        /// </summary>
        /// <param name="currentContext">The context which <see cref="ICallbackManager{TInstance}"/> is being resolved for.</param>
        /// <returns>New instance of a <see cref="ICallbackManager{TInstance}"/>.</returns>
        ICallbackManager<TInstance> CreateObjectCallbackManager(IOverStoreContext currentContext);
    }
}
