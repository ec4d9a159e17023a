using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.CallbackManager
{
    /// <summary>
    /// Calls the delegates in order; the first one that returns false stops the others and the
    /// operation.
    /// </summary>
    public sealed class DelegateCallbackManager<TInstance> : ICallbackManager<TInstance>
        where TInstance : class
    {
        private readonly IPersistenceServiceProvider _Provider;
        private readonly List<Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool>> _Callbacks;

        /// <summary>
        /// A null sequence of delegates means no callbacks.
        /// </summary>
        public DelegateCallbackManager(IPersistenceServiceProvider provider, IEnumerable<Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool>> callbacks)
        {
            if (ReferenceEquals(provider, null))
                throw new ArgumentNullException("provider");
            _Provider = provider;
            _Callbacks = callbacks == null ? new List<Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool>>() : callbacks.ToList();
        }

        public bool Callback(TInstance instance, PersistenceOperation operation)
        {
            return _Callbacks.All(c => c(instance, operation, _Provider));
        }
    }
}
