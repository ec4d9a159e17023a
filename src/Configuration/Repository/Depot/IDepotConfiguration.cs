using OverStore.Configuration.Repository.Depot.IdentifierGenerator;
using OverStore.Runtime.Repository.CallbackManager;
using OverStore.Runtime.Repository.Depot;
using OverStore.Runtime.Repository.Depot.IdentifierGenerator;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.Depot
{
    /// <summary>
    /// Represents an interface for configuring an depot.
    /// </summary>
    /// <typeparam name="TInstance">The type of instances that depot should handle.</typeparam>
    /// <typeparam name="TIdentifier">The type of identifiers of an instances that depot should handle.</typeparam>
    public interface IDepotConfiguration<TInstance, TIdentifier> where TInstance : class
    {
        /// <summary>
        /// Creates an instance of a <see cref="IDepot{TInstance,TIdentifier}"/> which is prepared for services by the configuration specified.
        /// </summary>
        /// <param name="currentContext">The context for which the depot should be created.</param>
        /// <returns>New instance of a <see cref="IDepot{TInstance,TIdentifier}"/>.</returns>
        IDepot<TInstance, TIdentifier> CreateObjectDepot(IOverStoreContext currentContext);
    }
}
