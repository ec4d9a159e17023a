/*
 * Per-type repository contract: reload, save, mark as deleted or dirty, add and attach single
 * instances, and run object readers with or without a parameter. Attach returns an instance, which
 * callers use in place of the one they passed in.
 */
namespace OverStore.Runtime.ObjectRepository
{
    using System.Collections.Generic;

    public interface IRepository<TInstance> : IRepositoryBase
        where TInstance : class
    {
        #region Persist instances
        bool Reload(TInstance instance);
        void Save(TInstance instance);
        void MarkAsDeleted(TInstance instance);
        void MarkAsDirty(TInstance instance);
        void Add(TInstance instance);
        TInstance Attach(TInstance instance);
        #endregion

        #region Readers
        IEnumerable<TInstance> ExecuteObjectReader<TParameter>(TParameter parameter)
            where TParameter : class;

        IEnumerable<TInstance> ExecuteObjectReader();
        #endregion

    }
}
