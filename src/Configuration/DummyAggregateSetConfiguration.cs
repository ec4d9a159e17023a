/*
 * Supplies one shared configuration per TInstance: CreateAggregateSet checks that a context was
 * passed, then returns the shared DummyAggregateSet value and makes no other use of the context.
 */
using System;
using OverStore.Configuration.Repository.AggregateSet;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.AggregateSet;

namespace OverStore.Configuration {
    public sealed class DummyAggregateSetConfiguration<TInstance> : IAggregateSetConfiguration<TInstance> where TInstance : class {
        public static readonly IAggregateSetConfiguration<TInstance> Value = new DummyAggregateSetConfiguration<TInstance>();
        /// <summary>
        /// The private constructor leaves Value as the only instance for each TInstance.
        /// </summary>
        private DummyAggregateSetConfiguration() { }

        #region IAggregateSetConfiguration`1 Members
        public IAggregateSet<TInstance> CreateAggregateSet(IOverStoreContext currentContext) {
            if (currentContext == null)
                throw new ArgumentNullException("currentContext");
            return DummyAggregateSet<TInstance>.Value;
        }
        #endregion
    }
}
