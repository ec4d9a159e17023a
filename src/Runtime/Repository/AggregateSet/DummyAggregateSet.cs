/*
 * Aggregate set whose handlers all do nothing, for repositories that need no aggregate processing.
 */
namespace OverStore.Runtime.Repository.AggregateSet
{
    public sealed class DummyAggregateSet<TInstance> : IAggregateSet<TInstance>, IRuntimeComponent
        where TInstance : class
    {
        /// <summary>
        /// The class holds no state, so one shared instance per TInstance can serve every caller;
        /// the builder's NoAggregates shortcuts name this type through SingletonConfiguration.
        /// </summary>
        public static readonly IAggregateSet<TInstance> Value = new DummyAggregateSet<TInstance>();

        #region IAggregateSet<TInstance> Members

        public void OnLoading(TInstance instance)
        {
        }

        public void OnLoaded(TInstance instance)
        {
        }

        public void OnSaving(TInstance instance)
        {
        }

        public void OnSaved(TInstance instance)
        {
        }

        public void OnMarkedAsDeleted(TInstance instance)
        {
        }

        public void OnAdded(TInstance instance)
        {
        }

        public void OnAcceptChanges(TInstance instance)
        {
        }

        #endregion
    }
}
