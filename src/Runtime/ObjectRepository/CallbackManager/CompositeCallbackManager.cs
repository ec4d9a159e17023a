using System;
using System.Collections.Generic;
using System.Linq;

namespace OverStore.Runtime.ObjectRepository.CallbackManager
{
    /// <summary>
    /// Calls the callback managers in order; the first one that returns false stops the others and
    /// the operation.
    /// </summary>
    public sealed class CompositeCallbackManager<TInstance> : ICallbackManager<TInstance>
        where TInstance : class
    {
        private readonly List<ICallbackManager<TInstance>> _Callbacks;

        public CompositeCallbackManager(IEnumerable<ICallbackManager<TInstance>> callbacks)
        {
            if (ReferenceEquals(callbacks, null))
                throw new ArgumentNullException("callbacks");
            _Callbacks = callbacks.ToList();
        }

        public bool Callback(TInstance instance, PersistenceOperation operation)
        {
            return _Callbacks.All(c => c.Callback(instance, operation));
        }
    }
}
