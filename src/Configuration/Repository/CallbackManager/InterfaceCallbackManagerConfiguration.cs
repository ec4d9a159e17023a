/*
 * Creates a callback manager for instance types that implement IStorageCallback, bound to the
 * session that is current when CreateComponent runs.
 */
using System;

using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.CallbackManager;

namespace OverStore.Configuration.Repository.CallbackManager
{
    public sealed class InterfaceCallbackManagerConfiguration<TInstance> : IComponentConfiguration<ICallbackManager<TInstance>>
        where TInstance : class, IStorageCallback

    {
        public ICallbackManager<TInstance> CreateComponent(IOverStoreContext currentContext)
        {
            if (currentContext == null) 
                throw new ArgumentNullException("currentContext");

            // Each call builds a new manager over the CurrentSession of that moment.
            return new InterfaceCallbackManager<TInstance>(currentContext.CurrentSession);
        }
    }
}
