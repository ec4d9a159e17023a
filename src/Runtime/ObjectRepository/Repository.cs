/*
 * Declares an abstract repository hierarchy. RepositoryBase exposes the handled Type and a
 * non-generic SaveAll, so callers can work with a repository without naming TInstance. Repository
 * adds per-instance save, reload, change and attach operations plus object readers.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.ObjectRepository
{
    public abstract class RepositoryBase : IRuntimeComponent
    {
        public abstract Type Type { get; }

        public abstract void SaveAll();
    }

    public abstract class Repository<TInstance> : RepositoryBase
        where TInstance : class
    {
        public abstract void Reload(TInstance instance);

        public abstract void Save(TInstance instance);

        public abstract void AcceptChanges(TInstance instance);

        public abstract void MarkAsDeleted(TInstance instance);

        public abstract void MarkAsDirty(TInstance instance);

        public abstract void Add(TInstance instance);

        public abstract TInstance Attach(TInstance instance);

        /// <summary>
        /// There are two reader overloads: one takes a parameter object limited to reference types,
        /// the other takes no parameter.
        /// </summary>
        public abstract IEnumerable<TInstance> ExecuteObjectReader<TParameter>(TParameter parameter)
            where TParameter : class;

        public abstract IEnumerable<TInstance> ExecuteObjectReader();
    }

    /// <summary>
    /// Adds identifier reading, updating and lookup to Repository; TIdentifier has no constraint
    /// here, unlike the struct constraint in the nullable GetInstance extension.
    /// </summary>
    public abstract class EntityRegistry<TInstance, TIdentifier> : Repository<TInstance>
        where TInstance : class
    {
        public abstract TIdentifier GetIdentifier(TInstance instance);

        public abstract void UpdateIdentifier(TInstance instance, TIdentifier newIdentifier);

        public abstract TInstance GetInstance(TIdentifier identifier);

        public abstract TInstance GetInstance(TIdentifier identifier, TypedRecord data);
    }
}
