/*
 * Contract for persisting a whole collection of instances at once. SupportCollectionPersisting
 * tells whether an implementation can handle a given collection before its other members are used.
 */
namespace OverStore.Runtime.CollectionPersisting
{
    using System.Collections.Generic;

    public interface ICollectionPersister<TInstance>
        where TInstance : class
    {
        bool SupportCollectionPersisting(IEnumerable<TInstance> collection);

        void Reload(IEnumerable<TInstance> collection);

        void Reload<TParameter>(IEnumerable<TInstance> collection, TParameter parameter) where TParameter : class;

        void Save(IEnumerable<TInstance> collection);

        void Add(IEnumerable<TInstance> collection);

        void MarkAsDeleted(IEnumerable<TInstance> collection);

        IEnumerable<TInstance> Attach(IEnumerable<TInstance> collection);
    }
}
