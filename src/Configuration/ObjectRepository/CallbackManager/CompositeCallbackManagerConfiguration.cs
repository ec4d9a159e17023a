/*
 * Builds a composite callback manager from the configured list, keeping list order.
 */
namespace OverStore.Configuration.ObjectRepository.CallbackManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Runtime.ObjectRepository.CallbackManager;

    /// <summary>
    /// Builds a callback manager that calls the managers of the listed configurations in order.
    /// </summary>
    public sealed class CompositeCallbackManagerConfiguration<TInstance> :
        IComponentConfiguration<ICallbackManager<TInstance>>
        where TInstance : class
    {
        public CompositeCallbackManagerConfiguration()
        {
            // Starts with an empty list, so callers can add to it without assigning one first.
            Callbacks = new List<IComponentConfiguration<ICallbackManager<TInstance>>>();
        }

        public List<IComponentConfiguration<ICallbackManager<TInstance>>> Callbacks { get; set; }

        public ICallbackManager<TInstance> CreateComponent(OverStore.Runtime.OverStoreContext.IOverStoreContext context)
        {
            if (ReferenceEquals(context, null)) throw new ArgumentNullException("context");
            // Select is deferred: each configuration's CreateComponent runs with this context when
            // the composite enumerates the sequence, not at this line.
            return new CompositeCallbackManager<TInstance>(this.Callbacks.Select(c => c.CreateComponent(context)));
        }
    }
}
