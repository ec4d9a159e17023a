using System.Collections.Generic;

namespace OverStore.Runtime.Repository.ObjectRepository.Depot
{
    /// <summary>
    /// Depot holds in-memory manged singleton instances for objects.
    /// </summary>
    public abstract class Depot<TInstance, TIdentifier> : IRuntimeComponent where TInstance : class
    {
        /// <summary>
        /// Retrieves current identifier of object registered in depot
        /// </summary>
        public abstract TIdentifier GetObjectIdentifier(TInstance instance);
        /// <summary>
        /// Changes identifier of cached instance of object
        /// </summary>
        public abstract void UpdateIdentifier(TInstance instance, TIdentifier newIdentifier);
        /// <summary>
        /// Registers instance in depot, but only if such instance <b>Instance Not Exists</b> in depot. Returns true if instance was registered, false otherwise
        /// </summary>
        public abstract bool PutInstanceIfNotExist(TInstance instance);
        /// <summary>
        /// Retrieves object from depot or, if not found, creates new one
        /// </summary>
        public abstract TInstance GetOrCreate(TIdentifier identifier, out bool created);
        /// <summary>
        /// Removes object from depot.
        /// </summary>
        public abstract void RemoveObject(TInstance instance);
        /// <summary>
        /// Retrieves all instances registered in depot.
        /// </summary>
        public abstract IEnumerable<TInstance> RegisteredObjects();
        /// <summary>
        /// Gets boolean value indicating if instance is registered in depot.
        /// </summary>
        public abstract bool IsInstanceRegistered(TInstance instance);
    }
}
