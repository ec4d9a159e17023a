/*
 * Declares generic persistence operations on reference-type instances and adds them to the
 * identifier lookups inherited from IRegistry. Most operations come in pairs: a single-instance
 * form and a collection form that takes an IEnumerable of the same type.
 */
namespace OverStore.Runtime.PersistenceServiceProvider
{
    using System.Collections.Generic;
    using OverStore.Runtime.Storage;

    public interface IPersistenceServiceProvider : IRegistry
    {
        /// <summary>
        /// Unlike the other single-instance operations, this one reports its outcome as a bool
        /// rather than returning void.
        /// </summary>
        bool Reload<TInstance>(TInstance instance) where TInstance : class;

        void ReloadCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;

        /// <summary>
        /// Both type arguments carry the class constraint, so the parameter must be a reference
        /// type.
        /// </summary>
        void ReloadCollection<TInstance, TParameter>(IEnumerable<TInstance> collection, TParameter parameter) where TInstance : class where TParameter : class;

        void Save<TInstance>(TInstance instance) where TInstance : class;

        void SaveCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;
        
        void MarkAsDeleted<TInstance>(TInstance instance) where TInstance : class;

        void MarkCollectionAsDeleted<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;

        void MarkAsDirty<TInstance>(TInstance instance) where TInstance : class;

        void MarkCollectionAsDirty<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;

        void Add<TInstance>(TInstance instance) where TInstance : class;

        void AddCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;

        /// <summary>
        /// Returns a TInstance, and the collection form returns a sequence, so callers should keep
        /// the returned objects rather than assume the arguments are used as they are.
        /// </summary>
        TInstance Attach<TInstance>(TInstance instance) where TInstance : class;

        IEnumerable<TInstance> AttachCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;

        /// <summary>
        /// Adds a TypedRecord argument to the IRegistry lookup of the same name, so implementing
        /// types expose both overloads.
        /// </summary>
        TInstance GetInstance<TInstance, TIdentifier>(TIdentifier identifier, TypedRecord data) where TInstance : class;

        IEnumerable<TItem> ExecuteObjectReader<TItem, TParameter>(TParameter parameter) where TItem : class where TParameter : class;

        IEnumerable<TItem> ExecuteObjectReader<TItem>() where TItem : class;

        void SaveAll();
    }
}
