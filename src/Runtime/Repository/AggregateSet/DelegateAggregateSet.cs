/*
 * Turns aggregate set events into calls to up to two caller-supplied delegates. Every event first
 * calls the any-action delegate and then one group delegate. Loading and saving go to the
 * before-persisting delegate, loaded and saved go to the after-persisting one, and added, marked
 * as deleted and accept changes go to the registration-changing one. Each call receives the
 * instance, an AggregateOperations value naming the event and the stored provider, and a null
 * delegate is skipped.
 */
using System;
using System.Diagnostics;

using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.Repository.AggregateSet
{
    public sealed class DelegateAggregateSet<TInstance> : IAggregateSet<TInstance>, IRuntimeComponent
        where TInstance : class
    {
        /// <summary>
        /// Passed unchanged as the last argument of every delegate call.
        /// </summary>
        private IPersistenceServiceProvider _Provider;
        /// <summary>
        /// Called for all seven events, before the matching group delegate; may be null.
        /// </summary>
        private readonly Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _AnyAction;
        /// <summary>
        /// Called for OnLoading and OnSaving.
        /// </summary>
        private readonly Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _BeforePersisting;
        /// <summary>
        /// Called for OnLoaded and OnSaved.
        /// </summary>
        private readonly Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _AfterPersisting;
        /// <summary>
        /// Called for OnAdded, OnMarkedAsDeleted and OnAcceptChanges.
        /// </summary>
        private readonly Action<TInstance, AggregateOperations, IPersistenceServiceProvider> _RegistrationChanging;

        /// <summary>
        /// Any delegate may be null to ignore its events; only the provider is required.
        /// </summary>
        public DelegateAggregateSet(Action<TInstance, AggregateOperations, IPersistenceServiceProvider> anyAction, Action<TInstance, AggregateOperations, IPersistenceServiceProvider> beforePersisting, Action<TInstance, AggregateOperations, IPersistenceServiceProvider> afterPersisting, Action<TInstance, AggregateOperations, IPersistenceServiceProvider> registrationChanging, IPersistenceServiceProvider provider)
        {
            if (provider == null) 
                throw new ArgumentNullException("provider");

            this._Provider = provider;
            this._AnyAction = anyAction;
            this._BeforePersisting = beforePersisting;
            this._AfterPersisting = afterPersisting;
            this._RegistrationChanging = registrationChanging;
        }

        void IAggregateSet<TInstance>.OnLoading(TInstance instance)
        {
            // Debug.Assert checks for null only in debug builds, so in a release build the
            // instance reaches the delegates unchecked.
            Debug.Assert(instance != null, "Loading of null instance");

            // The any-action delegate runs first, so it sees each event before the group delegate
            // does; for a load, both receive AggregateOperations.Loading.
            if (this._AnyAction != null)
                this._AnyAction(instance, AggregateOperations.Loading, this._Provider);

            if (this._BeforePersisting != null)
                this._BeforePersisting(instance, AggregateOperations.Loading, this._Provider);

        }

        void IAggregateSet<TInstance>.OnLoaded(TInstance instance)
        {
            Debug.Assert(instance != null, "Loaded the null instance");
            if (this._AnyAction != null)
                this._AnyAction(instance, AggregateOperations.Loaded, this._Provider);

            // Here loading has finished, so the after-persisting group receives Loaded, just as it
            // receives Saved from OnSaved.
            if (this._AfterPersisting != null)
                this._AfterPersisting(instance, AggregateOperations.Loaded, this._Provider);
        }

        void IAggregateSet<TInstance>.OnSaving(TInstance instance)
        {
            Debug.Assert(instance != null, "Saving null instance");
            if (this._AnyAction != null)
                this._AnyAction(instance, AggregateOperations.Saving, this._Provider);

            if (this._BeforePersisting != null)
                this._BeforePersisting(instance, AggregateOperations.Saving, this._Provider);
        }

        void IAggregateSet<TInstance>.OnSaved(TInstance instance)
        {
            Debug.Assert(instance != null, "Saved null instance");
            if (this._AnyAction != null)
                this._AnyAction(instance, AggregateOperations.Saved, this._Provider);

            if (this._AfterPersisting != null)
                this._AfterPersisting(instance, AggregateOperations.Saved, this._Provider);
        }

        void IAggregateSet<TInstance>.OnMarkedAsDeleted(TInstance instance)
        {
            Debug.Assert(instance != null, "Marked null instance as deleted.");
            if (this._AnyAction != null)
                this._AnyAction(instance, AggregateOperations.MarkAsDeleted, this._Provider);

            if (this._RegistrationChanging != null)
                this._RegistrationChanging(instance, AggregateOperations.MarkAsDeleted, this._Provider);
        }

        void IAggregateSet<TInstance>.OnAdded(TInstance instance)
        {
            Debug.Assert(instance != null, "Null instance is added.");

            if (this._AnyAction != null)
                this._AnyAction(instance, AggregateOperations.Add, this._Provider);

            // Adding counts as a registration change and is reported with AggregateOperations.Add.
            if (this._RegistrationChanging != null)
                this._RegistrationChanging(instance, AggregateOperations.Add, this._Provider);
        }

        void IAggregateSet<TInstance>.OnAcceptChanges(TInstance instance)
        {
            Debug.Assert(instance != null, "Accept changes of null instance.");

            if (this._AnyAction != null)
                this._AnyAction(instance, AggregateOperations.AcceptChanges, this._Provider);

            // Accepting changes also counts as a registration change.
            if (this._RegistrationChanging != null)
                this._RegistrationChanging(instance, AggregateOperations.AcceptChanges, this._Provider);
        }
    }
}
