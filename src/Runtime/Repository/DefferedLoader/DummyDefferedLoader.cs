namespace OverStore.Runtime.Repository.DefferedLoader
{
    using System;

    /// <summary>
    /// Represents a dummy deffered loader. This version do not perform 
    /// deffered loading or dependency tracking at all. All loads are
    /// being performed on the spot. 
    /// </summary>
    /// <typeparam name="TInstance">Type of instance that needs deffered loading.</typeparam>
    public sealed class DummyDefferedLoader<TInstance> : IDefferedLoader<TInstance> where TInstance : class
    {
        #region IDefferedLoader<TInstance> implementation

        /// <summary>
        /// Immediatele performs load action on specified instance.
        /// </summary>
        /// <param name="instance">Instance to perform action on.</param>
        /// <param name="loadAction">Load action to be performed.</param>
        public void LoadOrDeffer(TInstance instance, Action<TInstance> loadAction)
        {
            // Runs synchronously on the caller's thread; exceptions from loadAction propagate
            // directly to the caller.
            loadAction(instance);
        }

        /// <summary>
        /// Gets a value indicating whether specified instance waits for loading.
        /// Always returns false because loads are never deffered.
        /// </summary>
        /// <param name="instance">Instance to check.</param>
        public bool IsWaitForLoading(TInstance instance)
        {
            // Consistent with LoadOrDeffer, which finishes every load before returning, so nothing
            // is ever pending.
            return false;
        }
        #endregion

        #region IRuntimeComponent implementation

        /// <summary>
        /// Gets a flag that indicates whether this component is enabled
        /// to perform deffered loads.
        /// </summary>
        public bool IsEnabled
        {
            // Reports disabled even though LoadOrDeffer still executes loads; disabled here means
            // no deferral takes place.
            get { return false; }
        }

        #endregion
    }
}
