using System;
using System.Collections.Generic;
using OverStore.Runtime.PersistenceServiceProvider;
using System.Diagnostics;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker
{
    /// <summary>
    /// Tracks per identifier a lifecycle state (New, Existing, MarkedAsDeleted, Transient) and, for
    /// tracked existing objects, a state snapshot used to detect data changes.
    /// </summary>
    public abstract class ChangesTrackerBase<TInstance, TIdentifier, TState> : IChangesTracker<TInstance>
        where TInstance : class
        where TState : IEquatable<TState>
    {
        /// <summary>
        /// Clalculates the checksum of dump.
        /// </summary>
        /// <param name="dump">The dump of which checksum is calculated.</param>
        /// <param name="fields">The fields to calucaulte checksum.</param>
        /// <returns>The calculated checksum.</returns>
        /// <remarks>Checksum by default are calculated using 32-bit arithmetic with default overflow.</remarks>
        public static Int32 CalculateDumpChecksum(IRecord dump, IEnumerable<string> fields)
        {
            Debug.Assert(dump != null, "Calculating checksum of null dump");
            Debug.Assert(fields != null, "Calculating checksum with null fields");

            // Each field adds hash(name) + hash(value); addition is commutative, so field order
            // does not affect the result, and unchecked Int32 arithmetic wraps instead of
            // throwing.
            var checksum = 0;
            foreach (var fieldName in fields)
            {
                object value;
                // Fields absent from the dump are skipped rather than counted as null, so a
                // missing field and a null field give different sums only through the name hash.
                if (!dump.TryGetValue(fieldName, out value))
                    continue;
                //Special case when argument is null, default(Int32) shoud ne returned.
                //Int will overflow as default
                checksum += fieldName.GetHashCode() + (value == null ? 0 : value.GetHashCode());
            }
            return checksum;
        }

        /// <summary>
        /// Holds snapshots only for objects whose data was accepted or attached as existing;
        /// absence means changes cannot be compared.
        /// </summary>
        private readonly Dictionary<TIdentifier, TState> _Changes = new Dictionary<TIdentifier, TState>();
        private readonly Dictionary<TIdentifier, InstanceState> _InstanceStates = new Dictionary<TIdentifier, InstanceState>();
        private readonly IPersistenceServiceProvider _Provider;

        #region ctor
        protected ChangesTrackerBase(IPersistenceServiceProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("registryLocator");

            _Provider = provider;
        }
        #endregion

        /// <summary>
        /// Returns the comparable state of the instance; instanceData may be left null by
        /// implementations that do not read the record.
        /// </summary>
        protected abstract TState GetObjectStateCore(TInstance instance, Func<TInstance, IRecord> getInstanceData, out IRecord instanceData);

        private IRegistry<TInstance, TIdentifier> _Registry;
        protected IRegistry<TInstance, TIdentifier> Registry
        {
            get
            {
                // Resolved lazily on first use, so the provider need not have the registry ready
                // at construction time.
                if (_Registry == null)
                    _Registry = _Provider.GetRegistry<TInstance, TIdentifier>();
                return _Registry;
            }
        }

        #region IChangesTracker<TInstance> Members

        public void AquireNewInstance(TInstance instance)
        {
            Debug.Assert(instance != null, "Aquire null instance.");

            try
            {
                var identifier = Registry.GetIdentifier(instance);
                if (!_InstanceStates.ContainsKey(identifier))
                    _InstanceStates[identifier] = InstanceState.New;
                else
                    switch (_InstanceStates[identifier])
                    {
                        case InstanceState.New:
                        case InstanceState.Existing:
                            //if is already new or existing, do nothing.
                            break;
                        // Re-acquiring a deleted existing object undoes the deletion; it stays an
                        // existing row rather than becoming new.
                        case InstanceState.MarkedAsDeleted:
                            _InstanceStates[identifier] = InstanceState.Existing;
                            break;
                        // A transient object (created then deleted before saving) becomes new
                        // again when re-acquired.
                        case InstanceState.Transient:
                            _InstanceStates[identifier] = InstanceState.New;
                            break;
                    }
            }
            catch (RegistryOperationException ex)
            {
                throw new ChangesTrackerException("Error occured during aquire new instance.", ex);
            }
        }

        /// <summary>
        /// Explicitly marks the object as deleted.
        /// </summary>
        /// <param name="instance">The persistence actual instance.</param>
        public void MarkAsDeleted(TInstance instance)
        {
            Debug.Assert(instance != null, "Mark null instance as deleted");

            try
            {
                var identifier = Registry.GetIdentifier(instance);
                // An identifier never seen before is assumed to exist in storage, so deleting it
                // yields MarkedAsDeleted.
                if (!_InstanceStates.ContainsKey(identifier))
                    _InstanceStates[identifier] = InstanceState.MarkedAsDeleted;
                else if (_InstanceStates[identifier] == InstanceState.New || _InstanceStates[identifier] == InstanceState.Transient)
                    _InstanceStates[identifier] = InstanceState.Transient;
                else
                    _InstanceStates[identifier] = InstanceState.MarkedAsDeleted;
            }
            catch (RegistryOperationException ex)
            {
                throw new ChangesTrackerException("Error occured during mark instance as deleted.", ex);
            }
        }

        /// <summary>
        /// Accept object instance changes for concurrency checksum.
        /// </summary>
        /// <param name="instance">The instance to accept.</param>
        /// <param name="getInstanceData">The user specified state snapshot getter.</param>
        /// <remarks>Only for instances tracked by ORM.
        /// If instance is explicitly marked as deleted or is transient, checksum will be deleted, and instance will be tracked as new instance.</remarks>
        public void AcceptChanges(TInstance instance, Func<TInstance, IRecord> getInstanceData)
        {
            Debug.Assert(instance != null, "Accept Changes of null instance.");
            Debug.Assert(getInstanceData != null, "Accept Changes using null delegate for get instance data.");

            Func<TInstance, IRecord> safeGetInstanceData = _instance =>
            {
                try
                {
                    return getInstanceData(_instance);
                }
                catch (Exception ex)
                {
                    throw new ChangesTrackerException("Error occured during get instance data.", ex);
                }};
            try
            {
                var identifier = Registry.GetIdentifier(instance);
                // Accepting changes on a deleted or transient object reverts it to New and drops
                // its snapshot, so the next change check reports it as changed.
                if (_InstanceStates.ContainsKey(identifier) && (_InstanceStates[identifier] == InstanceState.MarkedAsDeleted || _InstanceStates[identifier] == InstanceState.Transient))
                {
                    //Revert deletion;
                    _InstanceStates[identifier] = InstanceState.New;
                    _Changes.Remove(identifier);
                }
                else
                {
                    // Otherwise the object is treated as saved: it becomes Existing and its
                    // current state becomes the baseline for change detection.
                    _InstanceStates[identifier] = InstanceState.Existing;
                    IRecord state;
                    _Changes[identifier] = GetObjectStateCore(instance, safeGetInstanceData, out state);
                }
            }
            catch (RegistryOperationException ex)
            {
                throw new ChangesTrackerException("Error occured during accept instance changes.", ex);
            }
        }

        /// <summary>
        /// Gets the instance state according to internal tracker.
        /// </summary>
        /// <param name="instance">The actual object.</param>
        /// <param name="getInstanceData">The user specified state snapshot getter.</param>
        /// <returns>The current persisted object state.</returns>
        public InstanceState GetInstanceState(TInstance instance, Func<TInstance, IRecord> getInstanceData)
        {
            Debug.Assert(instance != null, "Get state of null instance.");
            Debug.Assert(getInstanceData != null, "Get instance state using null delegate for get instance data.");

            try
            {
                var identifier = Registry.GetIdentifier(instance);
                InstanceState state;
                // An unknown instance is recorded as New on first query, so later calls see it as
                // tracked.
                if (!_InstanceStates.TryGetValue(identifier, out state))
                {
                    _InstanceStates[identifier] = InstanceState.New;
                    return InstanceState.New;
                }
                return state;
            }
            catch (RegistryOperationException ex)
            {
                throw new ChangesTrackerException("Error occured during get instance state.", ex);
            }
        }

        /// <summary>
        /// Determines whether is the identity data changed since last AcceptChanges or Attach call.
        /// </summary>
        /// <param name="instance">The persistence instance.</param>
        /// <param name="getInstanceData">The user specified state snapshot getter.</param>
        /// <param name="instanceData">The current instance data.</param>
        /// <returns><value>True</value> when identity is considered as changed.</returns>
        public bool IsInstanceDataChanged(TInstance instance, Func<TInstance, IRecord> getInstanceData, out IRecord instanceData)
        {
            Debug.Assert(instance != null, "Determines whether data changed on null instance.");
            Debug.Assert(getInstanceData != null, "Determines whether data changed using null delegate for get instance data.");

            Func<TInstance, IRecord> safeGetInstanceData = _instance =>
            {
                try
                {
                    return getInstanceData(_instance);
                }
                catch (Exception ex)
                {
                    throw new ChangesTrackerException("Error occured during get instance data.", ex);
                }
            };

            try
            {
                var identifier = Registry.GetIdentifier(instance);
                instanceData = null;
                // Without a stored snapshot the method falls through and reports true, leaving
                // instanceData null.
                if (_Changes.ContainsKey(identifier))
                {
                    TState currentState = GetObjectStateCore(instance, safeGetInstanceData, out instanceData);
                    // Relies on TState equality; a TState without value equality would report
                    // every object as changed.
                    return !_Changes[identifier].Equals(currentState);
                }
            }
            catch (RegistryOperationException ex)
            {
                throw new ChangesTrackerException("Error occured during determine instance data changes.", ex);
            }
            return true;
        }

        /// <summary>
        /// Attaches the specified actual instance to internal tracker, causing it already tracked.
        /// </summary>
        /// <param name="actualInstance">The actual instance.</param>
        /// <param name="getInstanceData">The user specified state snapshot getter.</param>
        /// <param name="objectExistsInStorage">Determines whether object exists in storage. This parameter controls InstanceState flags.</param>
        /// <param name="clearDeleteMark">Determines whether to clear object's deletion mark. This flag is valid only when <paramref name="objectExistsInStorage">objectExistsInStorage</paramref> is <value>True</value>.</param>
        /// <remarks>
        /// <b>Attach</b> operation can be performed to all objects created by <b>Repository</b>,
        /// child repositories can't be registered using <b>Attach</b> method. 
        /// 
        /// This method can be used to perform new instance state resumption.
        /// 
        /// </remarks>
        /// <seealso cref="IChangesTracker.AcceptChanges()"/>
        /// <seealso cref="IChangesTracker.AquireNewInstance()"/>
        /// <seealso cref="IChangesTracker.GetInstanceState()"/>
        /// <seealso cref="IChangesTracker.IsInstanceDataChanged()"/>
        /// <seealso cref="IChangesTracker.MarkAsDeleted()"/>
        public void Attach(TInstance actualInstance, Func<TInstance, IRecord> getInstanceData, bool objectExistsInStorage, bool clearDeleteMark)
        {
            Debug.Assert(actualInstance != null, "Attaching null actual instance.");
            Debug.Assert(getInstanceData != null, "GetInstanceData delegate is null.");

            Func<TInstance, IRecord> safeGetInstanceData = _instance =>
            {
                try
                {
                    return getInstanceData(_instance);
                }
                catch (Exception ex)
                {
                    throw new ChangesTrackerException("Error occured during get instance data.", ex);
                }
            };

            try
            {
                TIdentifier identifier = Registry.GetIdentifier(actualInstance);
                if (objectExistsInStorage)
                {
                    // Unknown identifiers default to Existing here so the state checks below
                    // always find an entry.
                    if (!_InstanceStates.ContainsKey(identifier))
                        _InstanceStates[identifier] = InstanceState.Existing;
                    var state = _InstanceStates[identifier];
                    if (state == InstanceState.MarkedAsDeleted)
                    {
                        // Without clearDeleteMark a deleted object stays deleted and gets no
                        // snapshot.
                        if (clearDeleteMark)
                        {
                            _InstanceStates[identifier] = InstanceState.Existing;
                            state = InstanceState.Existing;
                        }
                    }
                    else
                    {
                        _InstanceStates[identifier] = InstanceState.Existing;
                        state = InstanceState.Existing;
                    }

                    // Only objects that will stay in storage get a baseline snapshot; deleted ones
                    // lose any old one.
                    if (state != InstanceState.MarkedAsDeleted)
                    {
                        IRecord actualInstanceData;
                        _Changes[identifier] = GetObjectStateCore(actualInstance, safeGetInstanceData, out actualInstanceData);
                    }
                    else
                        _Changes.Remove(identifier);
                }
                else
                {
                    if (!_InstanceStates.ContainsKey(identifier))
                        _InstanceStates[identifier] = InstanceState.New;
                    var state = _InstanceStates[identifier];
                    // An object not in storage that was marked deleted becomes Transient, so it is
                    // neither inserted nor deleted.
                    if (state == InstanceState.MarkedAsDeleted)
                    {
                        _InstanceStates[identifier] = InstanceState.Transient;
                        state = InstanceState.Transient;
                    }
                    else
                    {
                        _InstanceStates[identifier] = InstanceState.New;
                        state = InstanceState.New;
                    }
                    // Objects not in storage never keep a snapshot, so they always count as
                    // changed.
                    _Changes.Remove(identifier);
                }
            }
            catch (RegistryOperationException ex)
            {
                throw new ChangesTrackerException("Error occured during attach instance.", ex);
            }
        }

        #endregion
    }
}
