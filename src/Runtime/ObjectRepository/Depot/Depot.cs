/*
 * Declares an abstract store of instances keyed by identifier, with lookup or creation by
 * identifier, identifier updates, registration checks, removal and enumeration; subclasses define
 * the storage.
 */
using System.Collections.Generic;

namespace OverStore.Runtime.ObjectRepository.Depot
{
    public abstract class Depot<TInstance, TIdentifier> : IRuntimeComponent
        where TInstance : class
    {
        public abstract TIdentifier GetObjectIdentifier(TInstance instance);

        public abstract void UpdateIdentifier(TInstance instance, TIdentifier newIdentifier);

        public abstract bool PutInstanceIfNotExist(TInstance instance);

        /// <summary>
        /// The out flag tells the caller whether the returned instance was newly created rather
        /// than found.
        /// </summary>
        public abstract TInstance GetOrCreate(TIdentifier identifier, out bool created);

        public abstract void RemoveObject(TInstance instance);

        public abstract IEnumerable<TInstance> RegisteredObjects();

        public abstract bool IsInstanceRegistered(TInstance instance);
    }
}
