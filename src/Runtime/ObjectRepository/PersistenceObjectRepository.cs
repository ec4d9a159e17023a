/*
 * Keeps instances of one type in step with the data storage. Reads go through the depot's
 * GetOrCreate, and only newly created instances are loaded with the select command and filled by
 * the mapper. Writes run in a scope from the scope manager: SaveCore picks insert, update or
 * delete from the changes tracker's state and records each handled instance in _Saved. When the
 * manager raises ScopeExited, OnScopeExited either accepts those instances' pending identifiers
 * and changes, dropping deleted ones from the depot, or rejects their pending identifiers, and
 * clears _Saved in both cases. Callbacks can cancel most steps, and the error transformer can
 * replace storage errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OverStore.Runtime.ObjectRepository.Attacher;
using OverStore.Runtime.ObjectRepository.CallbackManager;
using OverStore.Runtime.ObjectRepository.ChangesTracker;
using OverStore.Runtime.ObjectRepository.CommandSet;
using OverStore.Runtime.ObjectRepository.DeferredLoader;
using OverStore.Runtime.ObjectRepository.Depot;
using OverStore.Runtime.ObjectRepository.ErrorTransformer;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.ObjectRepository.Reader;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Scoping.Manager;

namespace OverStore.Runtime.ObjectRepository
{
    /// <summary>
    /// Repository of one instance type over a depot, a mapper, a command set and a changes tracker.
    /// Writes run inside an operation scope; new identifiers and changes are accepted when the
    /// outermost scope completes and new identifiers are rejected when it fails.
    /// </summary>
    public sealed class PersistenceObjectRepository<TInstance, TIdentifier> : IEntityRegistry<TInstance, TIdentifier>
        where TInstance : class
    {
        private readonly IPersistenceServiceProvider _Provider;
        private readonly ICallbackManager<TInstance> _CallbackManager;
        private readonly IDepot<TInstance, TIdentifier> _Depot;
        private readonly IDeferredLoader<TInstance> _DeferredLoader;
        private readonly IChangesTracker<TInstance> _ChangesTracker;
        private readonly ICommandSet _Commands;
        private readonly IDataStorage _Storage;
        private readonly IMapper<TInstance> _Mapper;
        private readonly IErrorTransformer<TInstance> _ErrorTransformer;
        private readonly IAttacher<TInstance, TIdentifier> _Attacher;
        private readonly OperationScopeManager _ScopeManager;
        /// <summary>
        /// Used by the parameterless ExecuteObjectReader; the parameterized readers below are
        /// searched in list order by parameter type.
        /// </summary>
        private readonly IReader<TInstance, TIdentifier> _ParameterlessReader;
        private readonly List<IReader<TInstance, TIdentifier>> _ParameterizedReaders;

        /// <summary>
        /// Instances saved in the current scope, by reference.
        /// </summary>
        private readonly List<TInstance> _Saved = new List<TInstance>();

        /// <summary>
        /// Callback manager, deferred loader, changes tracker, error transformer, attacher and
        /// readers may be null. Without a changes tracker, instance states are still kept and every
        /// existing instance counts as changed.
        /// </summary>
        public PersistenceObjectRepository(
            IPersistenceServiceProvider provider,
            ICallbackManager<TInstance> callbackManager,
            IDepot<TInstance, TIdentifier> depot,
            IDeferredLoader<TInstance> deferredLoader,
            IChangesTracker<TInstance> changesTracker,
            ICommandSet commands,
            IDataStorage storage,
            IMapper<TInstance> mapper,
            IErrorTransformer<TInstance> errorTransformer,
            IAttacher<TInstance, TIdentifier> attacher,
            OperationScopeManager scopeManager,
            IReader<TInstance, TIdentifier> parameterlessReader,
            IEnumerable<IReader<TInstance, TIdentifier>> parameterizedReaders)
        {
            // Only these six collaborators are required; the remaining ones are null-checked where
            // they are used.
            if (ReferenceEquals(provider, null)) throw new ArgumentNullException("provider");
            if (ReferenceEquals(depot, null)) throw new ArgumentNullException("depot");
            if (ReferenceEquals(commands, null)) throw new ArgumentNullException("commands");
            if (ReferenceEquals(storage, null)) throw new ArgumentNullException("storage");
            if (ReferenceEquals(mapper, null)) throw new ArgumentNullException("mapper");
            if (ReferenceEquals(scopeManager, null)) throw new ArgumentNullException("scopeManager");

            _Provider = provider;
            _CallbackManager = callbackManager;
            _Depot = depot;
            _DeferredLoader = deferredLoader;
            // The fallback tracker snapshots each instance as a NoState, whose Equals always
            // returns false.
            _ChangesTracker = changesTracker ?? new DelegateChangesTracker<TInstance, TIdentifier, NoState>(provider, i => new NoState());
            _Commands = commands;
            _Storage = storage;
            _Mapper = mapper;
            _ErrorTransformer = errorTransformer;
            _Attacher = attacher;
            _ParameterlessReader = parameterlessReader;
            // Copied into a list, so the given sequence is enumerated once and later changes to it
            // are not seen.
            _ParameterizedReaders = parameterizedReaders == null ? new List<IReader<TInstance, TIdentifier>>() : parameterizedReaders.ToList();

            _ScopeManager = scopeManager;
            // The handler runs on every scope exit this manager raises and reacts only to
            // PostCompleting and PostFailing.
            _ScopeManager.ScopeExited += OnScopeExited;
        }

        public Type Type
        {
            get { return typeof(TInstance); }
        }

        #region Identifiers

        public TIdentifier GetIdentifier(TInstance instance)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            // An unregistered instance is registered here with a generated identifier.
            return _Depot.GetObjectIdentifier(instance);
        }

        /// <summary>
        /// The new identifier stays pending until the scope that saved the instance completes.
        /// </summary>
        public void PutNewIdentifier(TInstance instance, TIdentifier newIdentifier)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            _Depot.PutNewIdentifier(instance, newIdentifier);
        }

        public TInstance GetInstance(TIdentifier identifier)
        {
            var instance = GetInstanceOrDefault(identifier);
            // A null from the lookup covers both a cancelled Loading callback and a missing row.
            if (instance == null)
                throw new PersistingRuntimeException(string.Format(CultureInfo.InvariantCulture,
                    "Repository error: instance of type {0} with identifier {1} is not found.", typeof(TInstance), identifier));
            return instance;
        }

        /// <summary>
        /// A tracked instance is returned as it is; otherwise the instance is loaded, through the
        /// deferred loader when one is enabled.
        /// </summary>
        public TInstance GetInstanceOrDefault(TIdentifier identifier)
        {
            bool created;
            var instance = _Depot.GetOrCreate(identifier, out created);
            if (created)
            {
                // With an enabled deferred loader, Load is passed as a delegate and the loader
                // decides when it runs; its boolean result is treated like that of a direct load.
                var loaded = _DeferredLoader != null && _DeferredLoader.IsEnabled
                    ? _DeferredLoader.LoadOrDelay(instance, Load)
                    : Load(instance);
                if (!loaded)
                {
                    // The freshly created placeholder is unregistered again, so a later call for
                    // the same identifier creates and loads a new instance instead of returning an
                    // empty one.
                    _Depot.RemoveObject(instance);
                    return null;
                }
            }
            return instance;
        }

        /// <summary>
        /// A new instance is filled from the given data instead of being loaded.
        /// </summary>
        public TInstance GetInstance(TIdentifier identifier, TypedRecord data)
        {
            if (data == null) throw new ArgumentNullException("data");
            bool created;
            var instance = _Depot.GetOrCreate(identifier, out created);
            // An already tracked instance is returned untouched and the data is ignored; for a new
            // one, a cancelled Loading callback skips filling.
            if (created && Callback(instance, PersistenceOperation.Loading))
                Fill(instance, data);
            return instance;
        }

        #endregion

        #region Persisting

        public bool Reload(TInstance instance)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            // Bypasses the depot and runs the select command again, overwriting the instance's
            // data when a row is found; returns Load's result.
            return Load(instance);
        }

        public void Save(TInstance instance)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            // Complete is reached only when SaveCore returns normally; an exception disposes the
            // scope without it.
            using (var scope = _ScopeManager.OpenScope())
            {
                SaveCore(instance);
                scope.Complete();
            }
        }

        public void SaveAll()
        {
            using (var scope = _ScopeManager.OpenScope())
            {
                // Saves each instance from a snapshot of the depot inside one scope, so the exit
                // handler treats all of them in the same pass.
                foreach (var instance in _Depot.RegisteredObjects())
                    SaveCore(instance);
                scope.Complete();
            }
        }

        public void Add(TInstance instance)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            // A cancelled Adding callback leaves the instance neither registered nor captured.
            if (!Callback(instance, PersistenceOperation.Adding))
                return;
            // An instance already in the depot keeps its identifier but is still captured as new
            // by the tracker.
            _Depot.TryPutInstance(instance);
            _ChangesTracker.CaptureNewInstance(instance);
        }

        public void MarkAsDeleted(TInstance instance)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            if (Callback(instance, PersistenceOperation.MarkingAsDeleted))
                _ChangesTracker.MarkAsDeleted(instance);
        }

        public void MarkAsDirty(TInstance instance)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            // Unlike MarkAsDeleted, no callback is asked, so marking as dirty cannot be cancelled.
            _ChangesTracker.MarkAsDirty(instance);
        }

        /// <summary>
        /// Returns the tracked instance for the given one, as the attacher's info says: a new
        /// instance is tracked itself, an existing one is replaced by the tracked instance with its
        /// identifier, which takes the given instance's data.
        /// </summary>
        public TInstance Attach(TInstance instance)
        {
            if (ReferenceEquals(instance, null)) throw new ArgumentNullException("instance");
            // A tracked instance is returned at once, without asking the attacher or the
            // callbacks.
            if (_Depot.IsInstanceRegistered(instance))
                return instance;
            if (_Attacher == null)
                throw new PersistingRuntimeException(string.Format(CultureInfo.InvariantCulture,
                    "Repository error: attaching instances of type {0} is not supported.", typeof(TInstance)));
            if (!Callback(instance, PersistenceOperation.Attaching))
                return instance;

            var info = new InstanceAttachInfo<TIdentifier>();
            _Attacher.ProvideAttachInfo(instance, info);

            var actual = instance;
            if (info.IsInstanceNew)
            {
                _Depot.TryPutInstance(instance);
                // With a caller-supplied identifier, the generated one is replaced right away by
                // putting and accepting the new one, without waiting for a scope; accepting throws
                // when another tracked instance already holds that identifier.
                if (!info.GenerateNewIdentifier)
                {
                    _Depot.PutNewIdentifier(instance, info.Identifier);
                    _Depot.AcceptNewIdentifier(instance);
                }
            }
            else
            {
                bool created;
                // The existing instance is found by the attacher's identifier; if it was not
                // tracked, an empty one is created and not loaded, so its data comes only from the
                // copy below.
                actual = _Depot.GetOrCreate(info.Identifier, out created);
                if (!ReferenceEquals(actual, instance))
                {
                    // The mapper's record for the given instance is wrapped as a typed record and
                    // applied to the tracked instance; the given instance is then cleared from the
                    // depot.
                    _Mapper.ApplyObjectData(new DataOfInstance(_Mapper.GetObjectData(instance, _Provider)), actual, _Provider);
                    _Depot.RemoveObject(instance);
                }
            }
            // The tracker receives the instance that is returned, together with whether it already
            // exists and whether the attacher reported its data as changed.
            _ChangesTracker.Attach(actual, !info.IsInstanceNew, info.AreInstanceDataChanged);
            return actual;
        }

        #endregion

        #region Readers

        public IEnumerable<TInstance> ExecuteObjectReader<TParameter>(TParameter parameter) where TParameter : class
        {
            // The first reader in list order whose parameter type accepts TParameter wins, so a
            // reader for a base type listed before a reader for a derived type handles both.
            // Matching uses the static type argument, not the runtime type of the parameter.
            var reader = _ParameterizedReaders.FirstOrDefault(r => r.ParameterType != null && r.ParameterType.IsAssignableFrom(typeof(TParameter)));
            if (reader == null)
                throw new PersistingRuntimeException(string.Format(CultureInfo.InvariantCulture,
                    "Repository error: instances of type {0} have no reader with parameter of type {1}.", typeof(TInstance), typeof(TParameter)));
            return reader.ExecuteReader(parameter);
        }

        public IEnumerable<TInstance> ExecuteObjectReader()
        {
            if (_ParameterlessReader == null)
                throw new PersistingRuntimeException(string.Format(CultureInfo.InvariantCulture,
                    "Repository error: instances of type {0} have no parameterless reader.", typeof(TInstance)));
            // The parameterless reader is run with a null parameter.
            return _ParameterlessReader.ExecuteReader(null);
        }

        #endregion

        #region Implementation

        private bool Callback(TInstance instance, PersistenceOperation operation)
        {
            // With no callback manager, every operation proceeds.
            return _CallbackManager == null || _CallbackManager.Callback(instance, operation);
        }

        /// <summary>
        /// Returns false when the callback cancels loading or no row is found.
        /// </summary>
        private bool Load(TInstance instance)
        {
            if (!Callback(instance, PersistenceOperation.Loading))
                return false;
            int rowsAffected;
            // The command's parameters come from the mapper's view of the instance's current data.
            // A row count of 0 means no row was found, and the instance is then left unfilled.
            var data = Execute(_Commands.SelectCommand, instance, out rowsAffected);
            if (rowsAffected == 0)
                return false;
            Fill(instance, data);
            return true;
        }

        private void Fill(TInstance instance, TypedRecord data)
        {
            _Mapper.ApplyObjectData(data, instance, _Provider);
            // Accepting changes right after applying the data makes the loaded data the tracker's
            // baseline. The result of the Loaded callback is ignored.
            _ChangesTracker.AcceptChanges(instance);
            Callback(instance, PersistenceOperation.Loaded);
        }

        /// <summary>
        /// Writes the instance as its state requires; the result of an insert or update is applied
        /// back to the instance. An instance already saved in the current scope, or waiting for
        /// deferred loading, is not written; one whose write a callback cancels stays unsaved.
        /// </summary>
        private void SaveCore(TInstance instance)
        {
            // The reference comparison ensures each instance is written at most once per scope,
            // even when it is saved again, e.g. by SaveAll after Save. Instances waiting for
            // deferred loading are skipped before any callback is raised.
            if (_Saved.Contains(instance, ReferenceEqualityComparer<TInstance>.Instance) ||
                (_DeferredLoader != null && _DeferredLoader.IsWaitForLoading(instance)))
                return;
            if (!Callback(instance, PersistenceOperation.Saving))
                return;

            // written stays true for the not-modified path and for any state not listed, such as
            // AddedThenDeleted, so those instances still enter _Saved and are accepted, or removed
            // from the depot, when the scope completes.
            var written = true;
            switch (_ChangesTracker.GetInstanceState(instance))
            {
                case InstanceState.Added:
                // Foreign instances are inserted the same way as added ones.
                case InstanceState.Foreign:
                    written = Write(instance, _Commands.InsertCommand, PersistenceOperation.Inserting, PersistenceOperation.Inserted, true);
                    break;
                case InstanceState.Existing:
                    if (_ChangesTracker.IsInstanceDataChanged(instance))
                        written = Write(instance, _Commands.UpdateCommand, PersistenceOperation.Updating, PersistenceOperation.Updated, true);
                    else
                        Callback(instance, PersistenceOperation.NotModified);
                    break;
                case InstanceState.MarkedAsDeleted:
                    written = Write(instance, _Commands.DeleteCommand, PersistenceOperation.Deleting, PersistenceOperation.Deleted, false);
                    break;
            }

            if (written)
                _Saved.Add(instance);
            // Saved is raised even when a callback cancelled the write.
            Callback(instance, PersistenceOperation.Saved);
        }

        /// <summary>
        /// Returns false when a callback cancels the write.
        /// </summary>
        private bool Write(TInstance instance, ICommand command, PersistenceOperation before, PersistenceOperation after, bool applyResult)
        {
            // Persisting is asked before the specific operation; if either callback cancels, no
            // command runs and no after-callbacks fire.
            if (!Callback(instance, PersistenceOperation.Persisting) || !Callback(instance, before))
                return false;
            int rowsAffected;
            var result = Execute(command, instance, out rowsAffected);
            // Delete passes false, so its result is not mapped back; the affected row count is not
            // checked here.
            if (applyResult)
                _Mapper.ApplyObjectData(result, instance, _Provider);
            Callback(instance, after);
            Callback(instance, PersistenceOperation.Persisted);
            return true;
        }

        /// <summary>
        /// Runs the command with the instance's data; a storage error goes through the error
        /// transformer, which may throw another exception instead.
        /// </summary>
        private TypedRecord Execute(ICommand command, TInstance instance, out int rowsAffected)
        {
            try
            {
                return _Storage.Execute(command, _Mapper.GetObjectData(instance, _Provider), out rowsAffected);
            }
            catch (PersistingRuntimeException ex)
            {
                // The transformer may throw its own exception; if it returns, the original
                // exception is rethrown with its stack trace intact.
                if (_ErrorTransformer != null)
                    _ErrorTransformer.Transform(ex);
                throw;
            }
        }

        private void OnScopeExited(object sender, OperationScopeActionEventArgs e)
        {
            // Pending identifiers are accepted before changes, and the state is read before
            // AcceptChanges, so the removal test sees the state in which the instance was written.
            if (e.Action == OperationScopeAction.PostCompleting)
            {
                foreach (var instance in _Saved)
                {
                    _Depot.AcceptNewIdentifier(instance);
                    var state = _ChangesTracker.GetInstanceState(instance);
                    _ChangesTracker.AcceptChanges(instance);
                    // Deleted instances leave the depot only at this point, so until completion
                    // they can still be found by their identifier.
                    if (state == InstanceState.MarkedAsDeleted || state == InstanceState.AddedThenDeleted)
                        _Depot.RemoveObject(instance);
                }
                // Clearing lets a later scope write these instances again; any other exit action
                // leaves _Saved unchanged.
                _Saved.Clear();
            }
            else if (e.Action == OperationScopeAction.PostFailing)
            {
                // On failure only pending identifiers are dropped; changes are left unaccepted,
                // and the instances keep their current identifiers.
                foreach (var instance in _Saved)
                    _Depot.RejectNewIdentifier(instance);
                _Saved.Clear();
            }
        }

        /// <summary>
        /// State used when no changes tracker is configured; two states are never equal.
        /// </summary>
        private struct NoState : IEquatable<NoState>
        {
            public bool Equals(NoState other)
            {
                return false;
            }
        }

        /// <summary>
        /// Typed view of the data the mapper gives for an instance.
        /// </summary>
        private sealed class DataOfInstance : TypedRecordBase
        {
            private readonly IRecord _Data;

            public DataOfInstance(IRecord data)
            {
                _Data = data;
            }

            public override bool TryGetValue(string name, out object result)
            {
                // Lookups are passed unchanged to the wrapped record.
                return _Data.TryGetValue(name, out result);
            }
        }

        #endregion
    }
}
