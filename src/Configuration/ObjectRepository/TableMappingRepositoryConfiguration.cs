/*
 * Fluent builder that gathers column mappings, one key, callbacks, error rules, an attacher and
 * readers, and turns them into a repository in CreateComponent. Each Map call appends an IMapping,
 * and the list order becomes the table's column order, the mapper's order and the order in which
 * the change hash is folded. CreateComponent needs Table and a key. It builds the table schema
 * from the mappings' columns, chains the callback managers, copies the mappings for the mapper and
 * changes tracker, and hands everything to PersistenceObjectRepositoryConfiguration, whose
 * CreateComponent produces the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Configuration.ObjectRepository.ChangesTracker;
using OverStore.Configuration.ObjectRepository.CommandSet;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Configuration.ObjectRepository.ErrorTransformer;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectRepository;
using OverStore.Runtime.ObjectRepository.Attacher;
using OverStore.Runtime.ObjectRepository.CallbackManager;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.ObjectRepository.ErrorTransformer;
using OverStore.Runtime.ObjectRepository.Reader;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Sql.TableSchema;

namespace OverStore.Configuration.ObjectRepository
{
    /// <summary>
    /// Configures a repository from a table alone: each mapping adds a column, and the table schema,
    /// the command set, the mapper, the depot and the changes tracker are built from the mappings
    /// with the SQL formatting of the data storage.
    /// </summary>
    public sealed class TableMappingRepositoryConfiguration<TInstance, TIdentifier> : RepositoryConfigurationBase<TInstance>
        where TInstance : class
    {
        /// <summary>
        /// The key mapping is in this list too, so its column is part of the table and its value
        /// part of the change hash.
        /// </summary>
        private readonly List<IMapping<TInstance>> _Mappings = new List<IMapping<TInstance>>();
        private readonly List<IComponentConfiguration<ICallbackManager<TInstance>>> _CallbackManagers = new List<IComponentConfiguration<ICallbackManager<TInstance>>>();
        /// <summary>
        /// Collects the delegates given to Callback; in the chain it comes after the managers added
        /// by WithCallbackManager.
        /// </summary>
        private readonly DelegateCallbackManagerConfiguration<TInstance> _Callbacks = new DelegateCallbackManagerConfiguration<TInstance>();
        /// <summary>
        /// Used only when TransformError added at least one case; otherwise the repository gets no
        /// error transformer.
        /// </summary>
        private readonly MatchErrorTransformerConfiguration<TInstance> _ErrorTransformer = new MatchErrorTransformerConfiguration<TInstance>();
        /// <summary>
        /// Set once by WithKey; CreateComponent refuses to run while it is null.
        /// </summary>
        private KeyMapping<TInstance, TIdentifier> _Key;
        /// <summary>
        /// Null unless WithAttacher was called, and passed on as is.
        /// </summary>
        private IComponentConfiguration<IAttacher<TInstance, TIdentifier>> _Attacher;

        /// <summary>
        /// Name of the table.
        /// </summary>
        public string Table { get; set; }

        public IComponentConfiguration<IReader<TInstance, TIdentifier>> ParameterlessReader { get; set; }

        public IEnumerable<IComponentConfiguration<IReader<TInstance, TIdentifier>>> ParameterizedReaders { get; set; }

        /// <summary>
        /// Maps the key column; the generator gives identifiers of new instances.
        /// </summary>
        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapKey(string name, Func<TInstance, TIdentifier> getValue, Action<TInstance, TIdentifier> setValue, IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> generator)
        {
            // The final false marks the key as not database-generated; MapDbGeneratedKey passes
            // true.
            return WithKey(new KeyMapping<TInstance, TIdentifier>(name, getValue, setValue, generator, false));
        }

        /// <summary>
        /// Maps a key column whose values the database generates; the generator gives temporary
        /// identifiers of new instances until they are inserted.
        /// </summary>
        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapDbGeneratedKey(string name, Func<TInstance, TIdentifier> getValue, Action<TInstance, TIdentifier> setValue, IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> generator)
        {
            return WithKey(new KeyMapping<TInstance, TIdentifier>(name, getValue, setValue, generator, true));
        }

        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapScalarValue<TValue>(string columnName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue)
        {
            // Same as the four-argument overload with a null error message.
            return MapScalarValue(columnName, getValue, setValue, null);
        }

        /// <summary>
        /// The error message is reported when the value is null.
        /// </summary>
        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapScalarValue<TValue>(string columnName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue, string errorMessage)
        {
            // allowNull is false here; MapNullableScalarValue differs only by passing true.
            return WithMapping(new ScalarMapping<TInstance, TValue>(columnName, getValue, setValue, errorMessage, false));
        }

        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapNullableScalarValue<TValue>(string columnName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue)
        {
            return MapNullableScalarValue(columnName, getValue, setValue, null);
        }

        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapNullableScalarValue<TValue>(string columnName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue, string errorMessage)
        {
            return WithMapping(new ScalarMapping<TInstance, TValue>(columnName, getValue, setValue, errorMessage, true));
        }

        /// <summary>
        /// Maps a column holding the identifier of a referenced instance; the error message is
        /// reported when there is no reference.
        /// </summary>
        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapReference<TReference, TReferenceIdentifier>(string columnName, Func<TInstance, TReference> getValue, Action<TInstance, TReference> setValue, string errorMessage)
            where TReference : class
        {
            // The column is not nullable; MapNullableReference is the same with allowNull true.
            return WithMapping(new ReferenceMapping<TInstance, TReference, TReferenceIdentifier>(columnName, getValue, setValue, errorMessage, false));
        }

        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapNullableReference<TReference, TReferenceIdentifier>(string columnName, Func<TInstance, TReference> getValue, Action<TInstance, TReference> setValue, string errorMessage)
            where TReference : class
        {
            return WithMapping(new ReferenceMapping<TInstance, TReference, TReferenceIdentifier>(columnName, getValue, setValue, errorMessage, true));
        }

        /// <summary>
        /// Adds a callback manager; every added manager is called.
        /// </summary>
        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> WithCallbackManager(IComponentConfiguration<ICallbackManager<TInstance>> callbackManager)
        {
            if (ReferenceEquals(callbackManager, null)) throw new ArgumentNullException("callbackManager");
            // Managers are kept in the order added and run after the base class's CallbackManager.
            _CallbackManagers.Add(callbackManager);
            return this;
        }

        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> Callback(Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool> callback)
        {
            _Callbacks.AddCallback(callback);
            return this;
        }

        /// <summary>
        /// Replaces a storage error whose message matches the pattern with a TException carrying the
        /// resulting message.
        /// </summary>
        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> TransformError<TException>(string pattern, MessageMatchType matchType, string resultingMessage)
            where TException : Exception
        {
            // Each call adds another case after the earlier ones; none replaces a previous case.
            _ErrorTransformer.MatchCases.Add(new MatchCase(typeof(TException), pattern, matchType, resultingMessage));
            return this;
        }

        public TableMappingRepositoryConfiguration<TInstance, TIdentifier> WithAttacher(IComponentConfiguration<IAttacher<TInstance, TIdentifier>> attacher)
        {
            // A later call replaces the earlier attacher, and passing null clears it.
            _Attacher = attacher;
            return this;
        }

        public override IRepository<TInstance> CreateComponent(IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            // Both checks throw a configuration error before any table, command set or repository
            // is built.
            if (string.IsNullOrEmpty(Table)) throw this.ConfigurationException("Table name is missing.");
            if (_Key == null) throw this.ConfigurationException("Key is not mapped.");

            // Columns are added in mapping order, with the key at the position where it was
            // mapped, so the first Map call gives the first column.
            var table = new Table { Name = Table };
            foreach (var mapping in _Mappings)
                table.WithColumn(mapping.CreateColumn());

            // The chain runs in this order: the base class's CallbackManager if set, the managers
            // from WithCallbackManager, the Callback delegates, then one delegate per mapping.
            var callbacks = new CompositeCallbackManagerConfiguration<TInstance>();
            if (CallbackManager != null)
                callbacks.Callbacks.Add(CallbackManager);
            callbacks.Callbacks.AddRange(_CallbackManagers);
            callbacks.Callbacks.Add(_Callbacks);
            // Each mapping's Callback becomes a delegate; the scalar and reference mappings always
            // return true, so they never stop the chain.
            callbacks.Callbacks.Add(new DelegateCallbackManagerConfiguration<TInstance> { CallbackDelegates = _Mappings.Select(m => (Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool>)m.Callback) });

            // The mapper and the change-state function share this copy, so both see the same
            // mappings in the same order.
            var mappings = _Mappings.ToList();
            var commands = new TableCommandSetConfiguration { TableSchema = table };
            // When the storage has no SQL formatting, the command set's SqlFormatting is left
            // unset.
            if (context.DataStorage.SqlFormatting != null)
                commands.SqlFormatting = context.DataStorage.SqlFormatting;
            // The key's getter, setter and generator become the depot. The change state is an int
            // folded over the mappings: it starts at 17 and computes hash * 31 + mapping hash for
            // each, letting overflow wrap. With two mappings hashing to 1 and 2, the state is
            // 17*31+1 = 528, then 528*31+2 = 16370. The error transformer is passed only when it
            // has cases.
            return new PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier>
            {
                CallbackManager = callbacks,
                DeferredLoader = DeferredLoader,
                Depot = new DelegateDepotConfiguration<TInstance, TIdentifier>
                {
                    GetStoredIdentifier = _Key.GetValue,
                    StoreIdentifierCopy = _Key.SetValue,
                    IdentifierGenerator = _Key.Generator
                },
                Mapper = new TableMapper<TInstance>(mappings),
                Commands = commands,
                ChangesTracker = new DelegateChangesTrackerConfiguration<TInstance, TIdentifier, int>
                {
                    GetStateFunc = instance => mappings.Aggregate(17, (hash, m) => unchecked(hash * 31 + m.GetInstanceHash(instance)))
                },
                ErrorTransformer = _ErrorTransformer.MatchCases.Count == 0 ? null : _ErrorTransformer,
                Attacher = _Attacher,
                ParameterlessReader = ParameterlessReader,
                ParameterizedReaders = ParameterizedReaders
            }.CreateComponent(context);
        }

        private TableMappingRepositoryConfiguration<TInstance, TIdentifier> WithKey(KeyMapping<TInstance, TIdentifier> key)
        {
            // A second MapKey or MapDbGeneratedKey call throws here, before anything is added.
            if (_Key != null) throw this.ConfigurationException("Key is already mapped.");
            _Key = key;
            // The key also goes through WithMapping, so it gets a column like any other mapping.
            return WithMapping(key);
        }

        private TableMappingRepositoryConfiguration<TInstance, TIdentifier> WithMapping(IMapping<TInstance> mapping)
        {
            // Names are not compared, so mapping the same column twice adds two entries.
            _Mappings.Add(mapping);
            return this;
        }
    }
}
