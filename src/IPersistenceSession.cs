/*
 * Public persistence API over the configured repositories: it reloads, saves, adds, attaches and
 * marks instances or collections for deletion. It looks instances up by identifier and reads item
 * sequences through readers, with or without a parameter. SaveAll saves across repositories. A
 * session is disposable and can open an OperationScope to group its operations.
 */
namespace OverStore
{
    using System;
    using System.Collections.Generic;
    using Scoping;

    public interface IPersistenceSession : IDisposable
    {
        bool Reload<TInstance>(TInstance instance) where TInstance : class;

        void ReloadCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;

        void ReloadCollection<TInstance, TParameter>(IEnumerable<TInstance> collection, TParameter parameter)
            where TInstance : class
            where TParameter : class;

        void Save<TInstance>(TInstance instance) where TInstance : class;

        void SaveCollection<TInstance>(IEnumerable<TInstance> collection) where TInstance : class;

        void SaveAll();

        void MarkAsDeleted<TInstance>(TInstance instance) where TInstance : class;

        void Add<TInstance>(TInstance instance) where TInstance : class;

        TInstance Attach<TInstance>(TInstance instance) where TInstance : class;

        TInstance GetByIdentifier<TInstance, TIdentifier>(TIdentifier objectIdentifier) where TInstance : class;

        TInstance GetByIdentifierOrDefault<TInstance, TIdentifier>(TIdentifier objectIdentifier) where TInstance : class;

        IEnumerable<TItem> CreateReader<TItem, TParameter>(TParameter parameter)
            where TParameter : class
            where TItem : class;

        IEnumerable<TItem> CreateReader<TItem>() where TItem : class;

        OperationScope OpenScope();
    }
}
