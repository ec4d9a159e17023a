using OverStore.Runtime.Storage;
using System;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker
{
    /// <summary>
    /// Represents an interface for controlling the changes of objects outside the instance itself.
    /// </summary>
    /// <typeparam name="TInstance">The type of instance which tracker should handle.</typeparam>
    public interface IChangesTracker<TInstance> where TInstance : class
    {
        /// <summary>
        /// Mark new instance as added to the storage and make all operations to add an element when SaveChanges is called.
        /// </summary>
        /// <param name="instance">The instance to be added to the storage.</param>
        void AquireNewInstance(TInstance instance);

        /// <summary>
        /// Mark the instance as deleted. It will not be accessible anymore.
        /// </summary>
        /// <param name="instance">The instance that should be marked as deleted.</param>
        void MarkAsDeleted(TInstance instance);

        /// <summary>
        /// Commits the current instance data into the tracker. All changes after the last call will be lost.
        /// </summary>
        /// <param name="instance">The instance to be accepted.</param>
        /// <param name="getInstanceData">The function which gives data corresponding to the given instance.</param>
        void AcceptChanges(TInstance instance, Func<TInstance, IRecord> getInstanceData);

        /// <summary>
        /// Gets the state of the specified instance. For avaliavle instances.
        /// </summary>
        /// <param name="instance">The instance which state will be reached.</param>
        /// <param name="getInstanceData">The function which gives data corresponding to the given instance.</param>
        InstanceState GetInstanceState(TInstance instance, Func<TInstance, IRecord> getInstanceData);

        /// <summary>
        /// Gets the value which indicates whether data of the instance was changed after the last call of <see cref="AcceptChanges"/>.
        /// </summary>
        /// <param name="instance">The instance which data will be checked.</param>
        /// <param name="getInstanceData">The function which gives data corresponding to the given instance.</param>
        /// <param name="instanceData">Current data of the instance for later update in a persistent storage.</param>
        /// <returns>True - if data of this instance was changed, otherwise - false.</returns>
        bool IsInstanceDataChanged(TInstance instance, Func<TInstance, IRecord> getInstanceData, out IRecord instanceData);

        /// <summary>
        /// Specifies the actual state of an instance which will be used for all next changes.
        /// </summary>
        /// <param name="actualInstance">The actual state of an instance to be avaliable now.</param>
        /// <param name="getInstanceData">The function which gives data corresponding to the given instance.</param>
        /// <param name="objectExistsInStorage">True if object exists in the persistent storage, otherwise - false.</param>
        /// <param name="clearDeleteMark">True if delete mark should be removed from the attached instance, otherwise - false.</param>
        void Attach(TInstance actualInstance, Func<TInstance, IRecord> getInstanceData, bool objectExistsInStorage, bool clearDeleteMark);
    }
}
