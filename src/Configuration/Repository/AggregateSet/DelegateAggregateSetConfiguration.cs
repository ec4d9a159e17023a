/*
 * Collects four optional callbacks. When the context requests a component, it passes the callbacks
 * and the context's persistence service provider to a new DelegateAggregateSet. Only a null
 * context is rejected; the delegates are not checked, so any of them may be null when the set is
 * built. The delegate references are read when CreateComponent runs, so reassigning a property
 * later does not change sets that already exist.
 */
using System;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.AggregateSet;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.Repository.AggregateSet
{
    public sealed class DelegateAggregateSetConfiguration<TInstance> : IComponentConfiguration<IAggregateSet<TInstance>> where TInstance : class
    {
        #region IComponentConfiguration<IAggregateSet<TInstance>> Members

        /// <summary>
        /// Explicit interface implementation, so it can be called only through
        /// IComponentConfiguration. Each call builds a new aggregate set from the current property
        /// values.
        /// </summary>
        IAggregateSet<TInstance> IComponentConfiguration<IAggregateSet<TInstance>>.CreateComponent(IOverStoreContext currentContext)
        {
            if (currentContext == null)
                throw new ArgumentNullException("currentContext");

            return
                new DelegateAggregateSet<TInstance>(AnyAction, BeforePersisting, AfterPersisting, RegistrationChanging,
                    currentContext.PersistenceServiceProvider);
        }

        /// <summary>
        /// All four callbacks share one signature: the instance, the AggregateOperations value and
        /// the persistence service provider. They are passed to the constructor in the order
        /// AnyAction, BeforePersisting, AfterPersisting, RegistrationChanging.
        /// </summary>
        private Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _AnyAction;
        public Action<TInstance, AggregateOperations, IPersistenceServiceProvider> AnyAction
        {
            get { return _AnyAction; }
            set { _AnyAction = value; }
        }

        private Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _BeforePersisting;
        public Action<TInstance, AggregateOperations, IPersistenceServiceProvider> BeforePersisting
        {
            get { return _BeforePersisting; }
            set { _BeforePersisting = value; }
        }

        private Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _AfterPersisting;
        public Action<TInstance, AggregateOperations, IPersistenceServiceProvider> AfterPersisting
        {
            get { return _AfterPersisting; }
            set { _AfterPersisting = value; }
        }

        private Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _RegistrationChanging;
        public Action<TInstance, AggregateOperations, IPersistenceServiceProvider> RegistrationChanging
        {
            get { return _RegistrationChanging; }
            set { _RegistrationChanging = value; }
        }
        #endregion
    }
}
