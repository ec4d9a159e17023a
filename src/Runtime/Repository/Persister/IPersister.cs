/*
 * Declares the per-instance persistence operations a persister offers: saving, accepting changes,
 * marking deleted, adding, attaching and reloading, with each operation taking the instance it
 * acts on.
 */
using OverStore.Runtime.Storage;
using OverStore.Runtime.Repository.Depot.IdentifierGenerator;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Runtime.Repository.Persister
{
    public interface IPersister<TInstance> where TInstance : class
    {
        void Save(TInstance instance);
        void AcceptChanges(TInstance instance);
        void MarkAsDeleted(TInstance instance);
        void Add(TInstance instance);
        /// <summary>
        /// Takes two instances of the same type plus options, so the caller names both the instance
        /// being attached and the actual one.
        /// </summary>
        void Attach(TInstance instanceToAttach, TInstance actualInstance, AttachOptions options);
        void Reload(TInstance instance);
        void Reload<TParameter>(TInstance instance, TParameter parameter) where TParameter : class;
        /// <summary>
        /// This overload receives the object's data as an IRecord from the caller.
        /// </summary>
        void Reload(TInstance instance, IRecord objectData);
    }
}
