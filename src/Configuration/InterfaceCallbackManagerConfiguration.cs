/*
 * Creates an InterfaceCallbackManager for object types that implement IStorageCallback, binding it
 * to the current session of the given context.
 */
using System;
using OverStore.Configuration.Repository.CallbackManager;
using OverStore.Runtime.Repository.CallbackManager;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes interface-based callback manager configuration.
    /// </summary>
    public sealed class InterfaceCallbackManagerConfiguration<TInstance> : ICallbackManagerConfiguration<TInstance>
        where TInstance : class, IStorageCallback
    {
        #region ICallbackManagerConfiguration<TInstance> Members

        /// <summary>
        /// Creates interface-based callback manager.
        /// </summary>
        public ICallbackManager<TInstance> CreateObjectCallbackManager(Runtime.OverStoreContext.IOverStoreContext currentContext)
        {
            if (currentContext == null) throw new ArgumentNullException("currentContext");

            // The session is read when this method is called, so the manager belongs to whichever
            // session the context holds at that moment.
            return new InterfaceCallbackManager<TInstance>(currentContext.CurrentSession);
        }

        #endregion
    }
}
