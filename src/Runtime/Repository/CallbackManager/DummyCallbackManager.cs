namespace OverStore.Runtime.Repository.CallbackManager
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Dummy callback manager that only validates callback calls.
    /// </summary>
    /// <typeparam name="TInstance">Type of object callback wil be reported for.</typeparam>
    public sealed class DummyCallbackManager<TInstance> : ICallbackManager<TInstance>
        where TInstance : class
    {
        #region ICallbackManager<TInstance> Members

        /// <summary>
        /// Dummy callback wich typically does nothing but validates itself.
        /// </summary>
        /// <param name="instance">
        /// Instance passed to callback. That parameter must never be null.
        /// </param>
        /// <returns>
        /// Value that determines whether the expression must return
        /// 'null'. That is eary skip instance loading.
        /// <value>'true'</value> is returned by default.
        /// </returns>
        public bool OnLoading(TInstance instance)
        {
            // Debug.Assert is compiled out of release builds, so a null instance goes through
            // silently there and true is returned.
            Debug.Assert(!ReferenceEquals(instance, null), "Null object passed to callback manager");
            // Returning true lets loading proceed; this manager never stops a load.
            return true;
        }

        /// <summary>
        /// Dummy callback wich typically does nothing but validates itself.
        /// </summary>
        /// <param name="instance">
        /// Instance passed to callback. That parameter must never be null.
        /// </param>
        public void OnLoaded(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Null object passed to callback manager");
        }

        /// <summary>
        /// Dummy callback wich typically does nothing but validates itself.
        /// </summary>
        /// <param name="instance">
        /// Instance passed to callback. That parameter must never be null.
        /// </param>
        /// <returns>
        /// Value that determines whether the expression must continue
        /// with instance save procedure.
        /// <value>'true'</value> is returned by default.
        /// </returns>
        public bool OnSaving(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Null object passed to callback manager");
            // Returning true means saving is never vetoed by this manager.
            return true;
        }

        /// <summary>
        /// Dummy callback wich typically does nothing but validates itself.
        /// </summary>
        /// <param name="instance">
        /// Instance passed to callback. That parameter must never be null.
        /// </param>
        public void OnSaved(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Null object passed to callback manager");
        }

        /// <summary>
        /// Dummy callback wich typically does nothing but validates itself.
        /// </summary>
        /// <param name="instance">
        /// Instance passed to callback. That parameter must never be null.
        /// </param>
        /// <returns>
        /// Value that determines whether the expression must continue
        /// with instance mark as deleted procedure.
        /// <value>'true'</value> is returned by default.
        /// </returns>
        public bool OnMarkingAsDeleted(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Null object passed to callback manager");
            // Returning true means marking as deleted is never vetoed by this manager.
            return true;
        }

        /// <summary>
        /// Dummy callback wich typically does nothing but validates itself.
        /// </summary>
        /// <param name="instance">
        /// Instance passed to callback. That parameter must never be null.
        /// </param>
        public void OnMarkedAsDeleted(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Null object passed to callback manager");
        }

        /// <summary>
        /// Dummy callback wich typically does nothing but validates itself.
        /// </summary>
        /// <param name="instance">
        /// Instance passed to callback. That parameter must never be null.
        /// </param>
        public void OnAcceptChanges(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Null object passed to callback manager");
        }

        #endregion
    }
}
