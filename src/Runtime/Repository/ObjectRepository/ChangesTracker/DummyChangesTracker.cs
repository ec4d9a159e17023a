/*
 * A change tracker that keeps no state. Every mutating call does nothing, every instance is
 * reported as existing, and no instance is ever reported as changed.
 */
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.Repository.ObjectRepository.ChangesTracker
{
    public sealed class DummyChangesTracker<TInstance> : IChangesTracker<TInstance> where TInstance : class
    {
        #region IChangesTracker<TInstance> Members

        void IChangesTracker<TInstance>.AquireNewInstance(TInstance instance)
        {
        }

        void IChangesTracker<TInstance>.MarkAsDeleted(TInstance instance)
        {
        }

        void IChangesTracker<TInstance>.AcceptChanges(TInstance instance)
        {
        }

        /// <summary>
        /// Returns Existing for any argument, including null, because the instance is never
        /// inspected.
        /// </summary>
        InstanceState IChangesTracker<TInstance>.GetInstanceState(TInstance instance)
        {
            return InstanceState.Existing;
        }

        bool IChangesTracker<TInstance>.IsInstanceDataChanged(TInstance instance)
        {
            return false;
        }

        /// <summary>
        /// All arguments, including the options, are ignored and nothing is recorded.
        /// </summary>
        void IChangesTracker<TInstance>.Attach(TInstance actualInstance, bool objectExistsInStorage,
                                               bool instanceDataAreChanged, AttachOptions options)
        {
        }

        #endregion
    }
}
