using OverStore.Runtime.Repository.Depot.IdentifierGenerator;
using OverStore.Runtime.OverStoreContext;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.Depot
{
    /// <summary>
    /// Represents an interface for identity map.
    /// </summary>
    /// <typeparam name="TInstance">The type of instance for which the depot is being configured.</typeparam>
    /// <typeparam name="TIdentifier">The type of identifier for which the depot is being configured.</typeparam>
    public interface IDepot<TInstance, TIdentifier> where TInstance : class
    {
        /// <summary>
        /// Gets an identifier value of a specified instance.
        /// </summary>
        /// <param name="instance">The instance which identifier will be retrieved.</param>
        TIdentifier GetObjectIdentifier(TInstance instance);

        /// <summary>
        /// Modifies the instance in the depot
        /// </summary>
        /// <param name="instance">The instance which is being modified.</param>
        /// <param name="newIdentifier">New identifier of the instance.</param>
        void UpdateIdentifier(TInstance instance, TIdentifier newIdentifier);

        /// <summary>
        /// Adds the instance to the depot if it is not already stored there.
        /// </summary>
        /// <param name="instance">The instance to store.</param>
        bool PutInstanceIfNotExist(TInstance instance);

        /// <summary>
        /// Tries to get existing instance or creates new one.
        /// </summary>
        /// <param name="identifier">The instance identifier.</param>
        /// <param name="created">True if instance was not found in the depot, otherwise - false.</param>
        /// <returns>Instance of an object was registered</returns>
        TInstance GetOrCreate(TIdentifier identifier, out bool created);
        
        /// <summary>
        /// Removes the instance from the depot.
        /// </summary>
        /// <param name="instance">The instance to be removed.</param>
        void RemoveObject(TInstance instance);

        /// <summary>
        /// Returns enumerable set of all objects registered in the depot.
        /// </summary>
        /// <returns>All registered instances.</returns>
        IEnumerable<TInstance> GetRegisteredObjects();
    }
}
