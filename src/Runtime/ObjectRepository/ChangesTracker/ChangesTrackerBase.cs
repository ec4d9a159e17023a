using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.ChangesTracker
{
    /// <summary>
    /// Base for trackers that remember a captured state per identifier and compare it later to
    /// decide whether an object changed. TState must be equatable because change detection relies
    /// on Equals between snapshots.
    /// </summary>
    public abstract class ChangesTrackerBase<TInstance, TIdentifier, TState> : IChangesTracker<TInstance>, IRuntimeComponent where TInstance : class
                                                                                   where TState : IEquatable<TState>
    {
        #region Properties

        private readonly IPersistenceServiceProvider _Provider;

        #endregion
        #region Properties

        /// <summary>
        /// Must return a snapshot that compares equal to an earlier one only when the persisted
        /// data are unchanged. It is called on accept and on attach, and compared in
        /// IsInstanceDataChanged.
        /// </summary>
        abstract protected TState GetObjectStateCore(TInstance instance);

        private readonly Dictionary<TIdentifier, TState> _Changes = new Dictionary<TIdentifier, TState>();
        private readonly Dictionary<TIdentifier, InstanceState> _InstanceStates = new Dictionary<TIdentifier, InstanceState>();
        /// <summary>
        /// Only the presence of a key matters here. The stored value is never read.
        /// </summary>
        private readonly Dictionary<TIdentifier, int> _DirtyInstances = new Dictionary<TIdentifier, int>();

        #endregion
        #region Constructor

        protected ChangesTrackerBase(IPersistenceServiceProvider provider)
        {
            if (ReferenceEquals(provider, null)) throw new ArgumentNullException("provider");

            this._Provider = provider;
        }

        #endregion


        #region IChangesTracker Members

        /// <summary>
        /// Sums name hash plus value hash for each listed property that exists on TInstance. Names
        /// that don't resolve are skipped, and a null value contributes 0. Addition is
        /// order-independent, so swapping two fields' values can give the same checksum. It can
        /// also overflow silently in an unchecked context.
        /// </summary>
        public static int CalculateDumpChecksum(TInstance instance, IEnumerable<string> fields)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Calculate checksum for null instance.");
            Debug.Assert(!ReferenceEquals(fields, null), "Calculating checksum with null fields");
                
            int checksum = 0;

            foreach (var name in fields)
            {
                var p = typeof(TInstance).GetProperty(name);

                if (ReferenceEquals(p, null)) continue;

                var value = p.GetValue(instance, null);

                checksum += name.GetHashCode() + (ReferenceEquals(value, null) ? 0 : value.GetHashCode());
            }

            return checksum;
        }

        /// <summary>
        /// Captures the state of a new object instance. Does nothing if the object state is already captured previously.
        /// </summary>
        /// <param name="instance">New object instance.</param>
        public void CaptureNewInstance(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Aquire null instance.");

            var identifier = this._Provider.GetIdentifier<TInstance, TIdentifier>(instance);

            // An unknown identifier starts as Added. Re-capturing after a delete undoes the
            // delete, so the object returns to the state it had before deletion.
            if (!this._InstanceStates.ContainsKey(identifier))
                this._InstanceStates[identifier] = InstanceState.Added;
            else
                switch(this._InstanceStates[identifier])
                {
                    case InstanceState.Existing:
                    case InstanceState.Foreign:
                    case InstanceState.Added:
                        break;
                    case InstanceState.MarkedAsDeleted:
                        this._InstanceStates[identifier] = InstanceState.Existing;
                        break;
                    case InstanceState.AddedThenDeleted:
                        this._InstanceStates[identifier] = InstanceState.Added;
                        break;
                }
        }
        /// <summary>
        /// Marks an object instance to be deleted.
        /// </summary>
        /// <param name="instance">Object instance to be deleted.</param>
        public void MarkAsDeleted(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Mark null instance as deleted");

            var identifier = this._Provider.GetIdentifier<TInstance, TIdentifier>(instance);

            // An unknown identifier is assumed to exist in storage, so it becomes MarkedAsDeleted.
            // Added or Foreign objects become AddedThenDeleted instead, and stay so when deleted again.
            if (!this._InstanceStates.ContainsKey(identifier))
                this._InstanceStates[identifier] = InstanceState.MarkedAsDeleted;
            else
            {
                if ((this._InstanceStates[identifier] == InstanceState.Added) ||
                   (this._InstanceStates[identifier] == InstanceState.Foreign) ||
                   (this._InstanceStates[identifier] == InstanceState.AddedThenDeleted))
                    this._InstanceStates[identifier] = InstanceState.AddedThenDeleted;
                else this._InstanceStates[identifier] = InstanceState.MarkedAsDeleted;
            }

        }
        public void MarkAsDirty(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Marks null instance as dirty.");

            var identifier = this._Provider.GetIdentifier<TInstance, TIdentifier>(instance);

            this._DirtyInstances[identifier] = 1;
        }
        /// <summary>
        /// Acknowledges changes to an object instance. This is to be called only after successfully persisting the object instance and its changes.
        /// If object is marked as deleted the state of the object tracker is discarded.
        /// </summary>
        /// <param name="instance">Object instance.</param>
        public void AcceptChanges(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Accept Changes of null instance.");
            
            var identifier = this._Provider.GetIdentifier<TInstance, TIdentifier>(instance);

            // Deleted objects lose all tracking after a save. Any other object becomes Existing
            // with a fresh snapshot, so later comparisons are against what was just persisted.
            if ((this._InstanceStates.ContainsKey(identifier)) && (
                (this._InstanceStates[identifier] == InstanceState.MarkedAsDeleted) ||
                (this._InstanceStates[identifier] == InstanceState.AddedThenDeleted)
                ))
            {
                this._InstanceStates.Remove(identifier);
                this._Changes.Remove(identifier);
            }
            else
            {
                this._InstanceStates[identifier] = InstanceState.Existing;
                this._Changes[identifier] = this.GetObjectStateCore(instance);
            }

            // The dirty flag is cleared in both branches, so an explicit MarkAsDirty lasts only
            // until the next accept.
            this._DirtyInstances.Remove(identifier);
        }
        /// <summary>
        /// Gets the state of an object instance in regard to the underlying storage.
        /// </summary>
        /// <param name="instance">Object to take state of.</param>
        /// <returns>State of the object instance.</returns>
        public InstanceState GetInstanceState(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Get state of null instance.");

            var identifier = this._Provider.GetIdentifier<TInstance, TIdentifier>(instance);
            
            InstanceState state;

            // A lookup on an untracked object also registers it as Added, so this getter changes
            // tracker state.
            if (!this._InstanceStates.TryGetValue(identifier, out state))
            {
                this._InstanceStates[identifier] = InstanceState.Added;
                return InstanceState.Added;
            }

            return state;            
        }

        /// <summary>
        /// Determines whether an object instance's data have been changed from their capture.
        /// </summary>
        /// <param name="instance">Object instance that is to be investigated for changes.</param>
        /// <returns>A Boolean value indicating whether the object instance's data have been changed from their capture.</returns>
        public bool IsInstanceDataChanged(TInstance instance)
        {
            Debug.Assert(!ReferenceEquals(instance, null), "Determines whether data changed on null instance.");

            var identifier = this._Provider.GetIdentifier<TInstance, TIdentifier>(instance);

            // An explicit dirty mark wins over snapshot comparison.
            if (this._DirtyInstances.ContainsKey(identifier))
                return true;

            if (this._Changes.ContainsKey(identifier))
            {
                var state = this.GetObjectStateCore(instance);
            
                return !this._Changes[identifier].Equals(state);
            }

            // With no snapshot there is nothing to compare against, so the object is treated as
            // changed.
            return true;
        }

        public void Attach(TInstance actualInstance, bool objectExistsInStorage, bool instanceDataAreChanged)
        {
            Debug.Assert(!ReferenceEquals(actualInstance, null), "Attaching null actual instance.");
            
            var identifier = this._Provider.GetIdentifier<TInstance, TIdentifier>(actualInstance);

            // Attach overwrites any earlier state, including a pending delete.
            this._InstanceStates[identifier] = (objectExistsInStorage ? InstanceState.Existing : InstanceState.Foreign);

            // Dropping the snapshot makes IsInstanceDataChanged report true until the next
            // AcceptChanges.
            if (instanceDataAreChanged)
                this._Changes.Remove(identifier);
            else
                this._Changes[identifier] = this.GetObjectStateCore(actualInstance);
        }

        #endregion
    }
}
