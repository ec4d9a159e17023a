/*
 * Static factory methods, grouped into nested static classes by component kind, each return a
 * configuration object for one persistence component. The kinds are ADO.NET commands and
 * parameters, loggers, read variants, command sets, aggregate sets, identifier generators, depots,
 * changes trackers, content managers, identifier providers and extractors, transfer managers,
 * deleted-items retrievers, data comparers, mappers and table schemas. Most methods first check
 * their arguments and throw ArgumentNullException on null or empty input, then fill a new
 * configuration through an object initializer. Several parameterless methods return
 * SingletonConfiguration<,>.Value instead of building a new object. Some factories build on
 * others: Depot calls IdentifierGenerator, and the public-contract methods derive tables, mappers
 * and tracked columns from TypeContract.GetPublicContract of the instance type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.ComponentModel;
using OverStore.Configuration.IdentifierProvider;
using OverStore.Configuration.TableSchema;
using OverStore.Configuration.Repository.AggregateSet;
using OverStore.Runtime.Repository.AggregateSet;
using OverStore.Configuration.Repository.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Configuration.Repository.ObjectRepository.Depot;
using OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.Repository.ObjectRepository.Depot;
using OverStore.Configuration.Repository.ObjectRepository.ChangesTracker;
using OverStore.Runtime.Repository.ObjectRepository.ChangesTracker;
using OverStore.Configuration.Repository.CollectionRepository.ChangesTracker;
using OverStore.Configuration.Repository.CollectionRepository.ContentManager;
using OverStore.Runtime.Repository.CollectionRepository.ContentManager;
using OverStore.Configuration.Repository.ObjectRepository.DataComparer;
using OverStore.Runtime.Repository.ObjectRepository.DataComparer;
using OverStore.Configuration.Repository.ObjectRepository.IdentifierExtractor;
using OverStore.Runtime.IdentifierProvider;
using OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor;
using OverStore.Configuration.Repository.ObjectRepository.TransferManager;
using OverStore.Runtime.Repository.ObjectRepository.TransferManager;
using OverStore.Configuration.Repository.CollectionRepository.DeletedItemsRetriever;
using OverStore.Runtime.Repository.CollectionRepository.DeletedItemsRetriever;
using OverStore.Configuration.Repository.ObjectRepository.CommandSet;
using OverStore.Configuration.PublicContract;
using OverStore.Configuration.Storage;
using OverStore.Runtime.Logger;
using OverStore.Configuration.Mapping;
using OverStore.Configuration.Mapping.Elements;
using OverStore.Runtime.Mapping;
using OverStore.Runtime.Accessors;
using OverStore.Configuration.ObjectReader.ReadVariants;
using OverStore.Runtime.Storage;
using System.Data;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.ObjectRepository.CommandSet;

namespace OverStore.Configuration.Components
{
    /// <summary>
    /// Root of the factory tree: callers reach a builder through the nested class of the component
    /// kind they need, and the outer class holds no fields of its own.
    /// </summary>
    public static class New
    {
        /// <summary>
        /// Builders for AdoNetCommandConfiguration and AdoParameter. Every command built here uses
        /// CommandType.Text, so the sql argument is run as SQL text and not as a stored procedure
        /// name.
        /// </summary>
        public static class Ado
        {
            /// <summary>
            /// Builds a read command whose result type is fixed to DataReaderResultset. An empty
            /// string is treated like null, so both "" and null throw ArgumentNullException.
            /// </summary>
            public static AdoNetCommandConfiguration ReadCommand(string sql)
            {
                if (string.IsNullOrEmpty(sql))
                {
                    throw new ArgumentNullException("sql");
                }
                return new AdoNetCommandConfiguration
                {
                    CommandType = CommandType.Text,
                    Sql = sql,
                    ResultType = AdoCommandResultType.DataReaderResultset
                };
            }

            /// <summary>
            /// Lets the caller pick how results of the write come back through resultType. The same
            /// empty-or-null rule on sql applies as for ReadCommand.
            /// </summary>
            public static AdoNetCommandConfiguration WriteCommand(string sql, AdoCommandResultType resultType)
            {
                if (string.IsNullOrEmpty(sql))
                {
                    throw new ArgumentNullException("sql");
                }
                return new AdoNetCommandConfiguration
                {
                    Sql = sql,
                    ResultType = resultType,
                    CommandType = CommandType.Text
                };
            }

            /// <summary>
            /// Delegates to the two-argument overload with AdoCommandResultType.OutputParameters.
            /// That choice means results of the write are expected in output parameters rather than
            /// in a result set, and the sql check happens in the overload.
            /// </summary>
            public static AdoNetCommandConfiguration WriteCommand(string sql)
            {
                return WriteCommand(sql, AdoCommandResultType.OutputParameters);
            }

            /// <summary>
            /// The four parameter builders differ only in two flags. NullableInputParam sets
            /// AllowNull true with Input, InputParam sets false with Input, NullableOutputParam
            /// sets true with Output, and OutputParam sets false with Output. Each rejects a null
            /// or empty name.
            /// </summary>
            public static AdoParameter NullableInputParam(string name, DbType type)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }
                return new AdoParameter
                {
                    AllowNull = true,
                    DbType = type,
                    Direction = ParameterDirection.Input,
                    Name = name
                };
            }

            /// <summary>
            /// Input parameter with AllowNull false, the non-nullable counterpart of
            /// NullableInputParam.
            /// </summary>
            public static AdoParameter InputParam(string name, DbType type)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }
                return new AdoParameter
                {
                    AllowNull = false,
                    DbType = type,
                    Direction = ParameterDirection.Input,
                    Name = name
                };
            }

            /// <summary>
            /// Output parameter with AllowNull true, for values the command may leave as null.
            /// </summary>
            public static AdoParameter NullableOutputParam(string name, DbType type)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }
                return new AdoParameter
                {
                    AllowNull = true,
                    DbType = type,
                    Direction = ParameterDirection.Output,
                    Name = name
                };
            }

            /// <summary>
            /// Output parameter with AllowNull false, the non-nullable counterpart of
            /// NullableOutputParam.
            /// </summary>
            public static AdoParameter OutputParam(string name, DbType type)
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException("name");
                }
                return new AdoParameter
                {
                    AllowNull = false,
                    DbType = type,
                    Direction = ParameterDirection.Output,
                    Name = name
                };
            }
        }

        /// <summary>
        /// Both logger choices return SingletonConfiguration&lt;ILogger, ...&gt;.Value. The
        /// configuration is selected only by the logger type, and no new object is built per call.
        /// </summary>
        public static class Logger
        {
            /// <summary>
            /// Configuration keyed on ConsoleLogger as the ILogger implementation.
            /// </summary>
            public static IComponentConfiguration<ILogger> ToConsole()
            {
                return SingletonConfiguration<ILogger, ConsoleLogger>.Value;
            }

            /// <summary>
            /// Configuration keyed on DummyLogger as the ILogger implementation.
            /// </summary>
            public static IComponentConfiguration<ILogger> Dummy()
            {
                return SingletonConfiguration<ILogger, DummyLogger>.Value;
            }
        }

        /// <summary>
        /// Builders for parameterized and default read variants. The overloads taking idColumn also
        /// attach a scalar identifier provider.
        /// </summary>
        public static class ReadVariant
        {
            /// <summary>
            /// Returns a bare configuration, leaving IdentifierProvider and
            /// UseResultSetForObjectConstruction at whatever the configuration type defaults to.
            /// </summary>
            public static ParameterizedReadVariantConfiguration<TItem,TItemIdentifier,TParameter> Parameterized<TItem,TItemIdentifier,TParameter>()
                where TItem : class
                where TParameter : class 
            {
                return new ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter>();
            }

            /// <summary>
            /// Wraps idColumn in a ScalarIdentifierProviderConfiguration, the same shape
            /// IdentifierProvider.Scalar returns, and passes the construction flag through. For
            /// example, idColumn "Id" yields IdentifierName = "Id".
            /// </summary>
            public static ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter> Parameterized<TItem, TItemIdentifier, TParameter>(string idColumn, bool useResultsetForObjectConstruction)
                where TItem : class
                where TParameter : class 
            {
                if (string.IsNullOrEmpty(idColumn)) throw new ArgumentNullException("idColumn");
                return new ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter>()
                {
                    IdentifierProvider = new ScalarIdentifierProviderConfiguration<TItemIdentifier>()
                    {
                        IdentifierName = idColumn
                    },
                    UseResultSetForObjectConstruction = useResultsetForObjectConstruction
                };
            }

            /// <summary>
            /// Default read variant with no identifier provider or construction flag set here.
            /// </summary>
            public static DefaultReadVariantConfiguration<TItem,TItemIdentifier> Default<TItem,TItemIdentifier>()
                where TItem : class
            {
                return new DefaultReadVariantConfiguration<TItem,TItemIdentifier>();
            }

            /// <summary>
            /// Same wiring as the idColumn overload of Parameterized, but for the default variant.
            /// A null or empty idColumn throws before anything is built.
            /// </summary>
            public static DefaultReadVariantConfiguration<TItem, TItemIdentifier> Default<TItem, TItemIdentifier>(string idColumn, bool useResultsetForObjectConstruction)
                where TItem : class
            {
                if (string.IsNullOrEmpty(idColumn)) throw new ArgumentNullException("idColumn");
                return new DefaultReadVariantConfiguration<TItem, TItemIdentifier>()
                {
                    IdentifierProvider = new ScalarIdentifierProviderConfiguration<TItemIdentifier>()
                    {
                        IdentifierName = idColumn
                    },
                    UseResultSetForObjectConstruction = useResultsetForObjectConstruction
                };
            }
        }

        /// <summary>
        /// Builders for TableCommandSetConfiguration, either from a type's public contract or from
        /// an explicit Table schema.
        /// </summary>
        public static class CommandSet
        {
            /// <summary>
            /// The table name comes from Type.Name. Generic types are rejected first, because their
            /// Type.Name carries a backtick and arity, e.g. List`1, which would otherwise become
            /// the table name.
            /// </summary>
            public static TableCommandSetConfiguration FromPublicContract<TInstance>(string identifierName, bool performDeleteAsUpdate)
            {
                Type type = typeof(TInstance);
                if (type.IsGenericType) throw new InvalidOperationException(string.Format("Can't create command set using public contract of generic type {0}.", type));
                
                // The contract is reflected from the type, and CreateTable turns it into a schema
                // keyed on identifierName.
                Contract contract = TypeContract.GetPublicContract(type);
                Table table = contract.CreateTable(type.Name, identifierName);
                
                return new TableCommandSetConfiguration
                {
                    PerformDeleteAsUpdate = performDeleteAsUpdate,
                    TableSchema = table
                };
            }

            /// <summary>
            /// Takes an explicit tableName, so generic TInstance is not rejected here. primaryKey
            /// is checked only for null, so an empty string passes on to CreateTable.
            /// </summary>
            public static TableCommandSetConfiguration FromPublicContract<TInstance>(string tableName, string primaryKey, bool performDeleteAsUpdate)
            {
                if (string.IsNullOrEmpty(tableName)) throw new ArgumentNullException("tableName");
                if (primaryKey == null) throw new ArgumentNullException("primaryKey");

                // Same contract-to-table path as the two-argument overload, but using the caller's
                // table and key names.
                Contract contract = TypeContract.GetPublicContract(typeof(TInstance));
                Table table = contract.CreateTable(tableName, primaryKey);

                return new TableCommandSetConfiguration
                {
                    PerformDeleteAsUpdate = performDeleteAsUpdate,
                    TableSchema = table
                };
            }

            /// <summary>
            /// The only builder here that sets SqlFormattingOptions explicitly. Both table and
            /// options are required.
            /// </summary>
            public static IComponentConfiguration<ICommandSet> FromTable(Table table, SqlFormattingOptions options, bool performDeleteAsUpdate)
            {
                if (table == null) throw new ArgumentNullException("table");
                if (options == null) throw new ArgumentNullException("options");

                return new TableCommandSetConfiguration
                {
                    PerformDeleteAsUpdate = performDeleteAsUpdate,
                    SqlFormattingOptions = options,
                    TableSchema = table
                };
            }

            /// <summary>
            /// Fixes formatting to SqlFormattingOptions.SqlServer and forwards to FromTable. That
            /// call repeats the null check on table and also checks the options value.
            /// </summary>
            public static IComponentConfiguration<ICommandSet> FromSqlTable(Table table, bool performDeleteAsUpdate)
            {
                if (table == null) throw new ArgumentNullException("table");
                return FromTable(table, SqlFormattingOptions.SqlServer, performDeleteAsUpdate);
            }
        }

        /// <summary>
        /// Builders for aggregate-set configurations, which pair an instance type with accessors
        /// for its aggregated members.
        /// </summary>
        public static class Aggregate
        {
            /// <summary>
            /// A null array and an empty params call, such as Composite&lt;T&gt;() with no
            /// arguments, both throw ArgumentNullException. The array is assigned to Aggregates as
            /// given.
            /// </summary>
            public static IComponentConfiguration<IAggregateSet<TInstance>> Composite<TInstance>(params IComponentConfiguration<IAggregateSet<TInstance>>[] aggregates)
                where TInstance : class
            {
                if (aggregates == null || aggregates.Length == 0) throw new ArgumentNullException("aggregates");

                return new CompositeAggregateSetConfiguration<TInstance>()
                {
                    Aggregates = aggregates
                };
            }

            /// <summary>
            /// Creates property to instance aggregate properties. In case of ObjectRepository sets internal instance reference, in case of Collection - new reference after clearing original collection.
            /// </summary>
            public static IComponentConfiguration<IAggregateSet<TInstance>> Create<TInstance, TAggregate>(ITypedAccessor<TInstance, TAggregate> accessor, AggregateOperations mode)
                where TInstance : class
                where TAggregate : class
            {
                // The accessor is required, while mode is passed straight into Operations with no
                // check.
                if (accessor == null) throw new ArgumentNullException("accessor");

                return new AggregateConfiguration<TInstance, TAggregate>
                {
                    Operations = mode,
                    AggregateAccessor = accessor
                };
            }

            /// <summary>
            /// Creates property to instance aggregate properties. In case of ObjectRepository sets internal instance reference, in case of Collection - new reference after clearing original collection.
            /// </summary>
            public static IComponentConfiguration<IAggregateSet<TInstance>> Create<TInstance, TAggregate>(string propertyName, AggregateOperations mode)
                where TInstance : class
                where TAggregate : class
            {
                // Resolves the aggregate through a PropertyAccessor built from propertyName. The
                // name is checked only for null or empty here, and any lookup of the property
                // happens inside PropertyAccessor.
                if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

                return new AggregateConfiguration<TInstance, TAggregate>
                {
                    Operations = mode,
                    AggregateAccessor = new PropertyAccessor<TInstance, TAggregate>(propertyName)
                };
            }

            /// <summary>
            /// Singleton configuration keyed on DummyAggregateSet&lt;TInstance&gt;, so the value
            /// depends only on TInstance.
            /// </summary>
            public static IComponentConfiguration<IAggregateSet<TInstance>> Dummy<TInstance>()
                where TInstance : class
            {
                return SingletonConfiguration<IAggregateSet<TInstance>, DummyAggregateSet<TInstance>>.Value;
            }
        }

        /// <summary>
        /// Builders for identifier generators. InstanceGeneratedIdentifiers and Depot rely on the
        /// private NextIdAccessor adapter below.
        /// </summary>
        public static class IdentifierGenerator
        {
            /// <summary>
            /// Singleton keyed on GuidGenerator&lt;TInstance&gt;, so one configuration value serves
            /// each TInstance.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, Guid>> Guid<TInstance>()
                where TInstance : class
            {
                return SingletonConfiguration<IIdentifierGenerator<TInstance, Guid>, GuidGenerator<TInstance>>.Value;
            }

            /// <summary>
            /// Only a zero increment is rejected. Negative increments and any starting value,
            /// including negatives, pass into the configuration unchanged.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, int>> Seq<TInstance>(int startingValue, int increment)
                where TInstance : class
            {
                if (increment == 0) throw new ArgumentException("Increment should be different than zero.");

                return new SequentialGeneratorConfiguration<TInstance>()
                {
                    StartingValue = startingValue,
                    Increment = increment
                };
            }

            /// <summary>
            /// Creates delegate based ID generator.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> Delegate<TInstance, TIdentifier>(Func<TInstance, TIdentifier, TIdentifier> nextIdentifier, TIdentifier startingValue)
                where TInstance : class
            {
                // nextIdentifier receives the instance and a value of the identifier type and
                // returns the next identifier. startingValue is stored as StartingValue.
                if (nextIdentifier == null) throw new ArgumentNullException("nextIdentifier");
                return new DelegateGeneratorConfiguration<TInstance, TIdentifier>()
                {
                    NextIdentifierFunc = nextIdentifier,
                    StartingValue = startingValue
                };
            }

            /// <summary>
            /// Creates delegate based ID generator. Starting value is equal to default(T) of identifier type.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> Delegate<TInstance, TIdentifier>(Func<TInstance, TIdentifier, TIdentifier> nextIdentifier)
                where TInstance : class
            {
                // Same as the overload above, but StartingValue is never assigned here, so it
                // keeps the configuration's default.
                if (nextIdentifier == null) throw new ArgumentNullException("nextIdentifier");
                return new DelegateGeneratorConfiguration<TInstance, TIdentifier>()
                {
                    NextIdentifierFunc = nextIdentifier
                };
            }

            /// <summary>
            /// Generator reads object identifier value from instance and set it in instance during object insert.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> InstanceGeneratedIdentifiers<TInstance, TIdentifier>(string propertyName)
                where TInstance : class
            {
                // Builds a PropertyAccessor from the name and wraps it in NextIdAccessor. The
                // resulting generator function therefore returns the instance's current property
                // value and ignores its second argument.
                if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

                // NextIdAccessor adapts the accessor's one-argument read to the two-argument Func
                // shape that NextIdentifierFunc requires.
                NextIdAccessor<TInstance, TIdentifier> nextIdAccessor = new NextIdAccessor<TInstance, TIdentifier>(new PropertyAccessor<TInstance, TIdentifier>(propertyName));

                return new DelegateGeneratorConfiguration<TInstance, TIdentifier>()
                {
                    NextIdentifierFunc = nextIdAccessor.GetIdentifier
                };
            }

            /// <summary>
            /// Generator reads object identifier value from instance and set it in instance during object insert.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> InstanceGeneratedIdentifiers<TInstance, TIdentifier>(ITypedAccessor<TInstance, TIdentifier> identifierAccessor)
                where TInstance : class
            {
                // Same wiring as the string overload, but with a caller-supplied accessor.
                // Depot.WithInternalKey uses it to read keys through delegates.
                if (identifierAccessor == null) throw new ArgumentNullException("identifierAccessor");

                NextIdAccessor<TInstance, TIdentifier> nextIdAccessor = new NextIdAccessor<TInstance, TIdentifier>(identifierAccessor);

                return new DelegateGeneratorConfiguration<TInstance, TIdentifier>()
                {
                    NextIdentifierFunc = nextIdAccessor.GetIdentifier
                };
            }

            /// <summary>
            /// Adapter holding one accessor. Its GetIdentifier method is handed to
            /// DelegateGeneratorConfiguration as a method-group delegate.
            /// </summary>
            private sealed class NextIdAccessor<TInstance, TIdentifier>
                where TInstance : class
            {
                /// <summary>
                /// Set once in the constructor and only read afterwards; the constructor does not
                /// null-check it, and the public callers check before constructing.
                /// </summary>
                private readonly ITypedAccessor<TInstance, TIdentifier> _IdentifierAccessor;

                public NextIdAccessor(ITypedAccessor<TInstance, TIdentifier> identifierAccessor)
                {
                    _IdentifierAccessor = identifierAccessor;
                }

                /// <summary>
                /// The second argument is discarded, so the identifier is whatever the instance
                /// holds when called. For example, an int property never set yields 0.
                /// </summary>
                public TIdentifier GetIdentifier(TInstance instance, TIdentifier unused)
                {
                    return _IdentifierAccessor.GetValue(instance);
                }
            }
        }

        /// <summary>
        /// Builders for DelegateDepotConfiguration, which combine how instances are created, how
        /// identifiers are applied, and which identifier generator is used.
        /// </summary>
        public static class Depot
        {
            /// <summary>
            /// getKeyFunc is wrapped in an ExpressionAccessor whose setter does nothing. The
            /// generator can read the key, but writes through that accessor are dropped, and no
            /// ApplyIdentifierAction is set here.
            /// </summary>
            public static IComponentConfiguration<IDepot<TInstance, TIdentifier>> WithInternalKey<TInstance, TIdentifier>(Func<TInstance, TIdentifier> getKeyFunc, Func<TInstance> createInstance)
                where TInstance : class
            {
                if (getKeyFunc == null) throw new ArgumentNullException("getKeyFunc");
                if (createInstance == null) throw new ArgumentNullException("createInstance");
                return new DelegateDepotConfiguration<TInstance, TIdentifier>()
                {
                    CreateInstanceFunction = createInstance,
                    IdentifierGenerator = IdentifierGenerator.InstanceGeneratedIdentifiers(new ExpressionAccessor<TInstance, TIdentifier>(getKeyFunc, (_inst, _val) => {}))
                };
            }

            /// <summary>
            /// Uses one PropertyAccessor both to write identifiers, through ApplyIdentifierAction,
            /// and to read them, through the generator.
            /// </summary>
            public static IComponentConfiguration<IDepot<TInstance, TIdentifier>> WithInternalKey<TInstance, TIdentifier>(string propertyName)
                where TInstance : class
            {
                if (string.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");

                PropertyAccessor<TInstance, TIdentifier> accessor = new PropertyAccessor<TInstance, TIdentifier>(propertyName);

                // accessor.SetValue and Activator.CreateInstance<TInstance> are passed as method
                // groups. The latter throws MissingMethodException at run time if TInstance lacks
                // a public parameterless constructor.
                return new DelegateDepotConfiguration<TInstance, TIdentifier>()
                {
                    ApplyIdentifierAction = accessor.SetValue,
                    CreateInstanceFunction = Activator.CreateInstance<TInstance>,
                    IdentifierGenerator = IdentifierGenerator.InstanceGeneratedIdentifiers(accessor)
                };
            }

            /// <summary>
            /// Integer keys come from a SequentialGeneratorConfiguration left at its default
            /// StartingValue and Increment. The no-op ApplyIdentifierAction means generated values
            /// are not written back to the instance.
            /// </summary>
            public static IComponentConfiguration<IDepot<TInstance, int>> Auto<TInstance>()
                where TInstance : class
            {
                return new DelegateDepotConfiguration<TInstance, int>()
                {
                    ApplyIdentifierAction = (o, i) => {},
                    CreateInstanceFunction = Activator.CreateInstance<TInstance>,
                    IdentifierGenerator = new SequentialGeneratorConfiguration<TInstance>()
                };
            }

            /// <summary>
            /// Every part is caller-supplied and required: a null createInstance,
            /// applyIdentifierAction or idGenerator throws ArgumentNullException.
            /// </summary>
            public static IComponentConfiguration<IDepot<TInstance, TIdentifier>> Delegate<TInstance, TIdentifier>(Func<TInstance> createInstance, Action<TInstance, TIdentifier> applyIdentifierAction, IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> idGenerator)
                where TInstance : class
            {
                if (createInstance == null) throw new ArgumentNullException("createInstance");
                if (applyIdentifierAction == null) throw new ArgumentNullException("applyIdentifierAction");
                if (idGenerator == null) throw new ArgumentNullException("idGenerator");

                return new DelegateDepotConfiguration<TInstance, TIdentifier>()
                {
                    CreateInstanceFunction = createInstance,
                    ApplyIdentifierAction = applyIdentifierAction,
                    IdentifierGenerator = idGenerator
                };
            }
        }

        /// <summary>
        /// Builders for changes trackers: checksums over named columns, collection dumps,
        /// delegate-based state snapshots, and a dummy singleton.
        /// </summary>
        public static class ChangesTracker
        {
            /// <summary>
            /// Tracks every element name in TInstance's public contract. For example, contract
            /// elements Name and Price give Columns = { "Name", "Price" }.
            /// </summary>
            public static IComponentConfiguration<IChangesTracker<TInstance>> Checksum<TInstance, TIdentifier>()
                where TInstance : class
            {
                Contract contract = TypeContract.GetPublicContract(typeof(TInstance));

                return new ChecksumObjectChangesTrackerConfiguration<TInstance, TIdentifier>()
                {
                    Columns = contract.Elements.Select(e => e.Name).ToArray()
                };
            }

            public static IComponentConfiguration<IChangesTracker<TInstance>> Checksum<TInstance, TIdentifier>(params string[] columns) 
                where TInstance : class
            {

                // A null array, an empty array, or any null entry all throw ArgumentNullException.
                // Empty strings inside the array are not checked and pass through.
                if (columns == null || columns.Length==0 || columns.Any(c=>c==null)) throw new ArgumentNullException("columns");

                return new ChecksumObjectChangesTrackerConfiguration<TInstance, TIdentifier>()
                {
                    Columns = columns
                };
            }

            /// <summary>
            /// Returns the concrete collection tracker configuration type rather than the
            /// interface, and takes no arguments.
            /// </summary>
            public static DumpCollectionChangesTrackerConfiguration<TCollection, TItem> Dump<TCollection,TItem>()
                where TCollection : class
                where TItem : class
            {
                return new DumpCollectionChangesTrackerConfiguration<TCollection, TItem>();
            }

            /// <summary>
            /// The IEquatable&lt;TState&gt; constraint guarantees that two states returned by
            /// getStateFunc can be compared through IEquatable&lt;TState&gt;.Equals.
            /// </summary>
            public static IComponentConfiguration<IChangesTracker<TInstance>> Delegate<TInstance, TIdentifier, TState>(Func<TInstance, TState> getStateFunc)
                where TInstance : class
                where TState : IEquatable<TState>
            {
                if (getStateFunc == null) throw new ArgumentNullException("getStateFunc");

                return new DelegateChangesTrackerConfiguration<TInstance, TIdentifier, TState>()
                {
                    GetStateFunc = getStateFunc
                };
            }

            /// <summary>
            /// TIdentifier appears in neither type argument of SingletonConfiguration. The returned
            /// value therefore depends only on TInstance, whatever TIdentifier is.
            /// </summary>
            public static IComponentConfiguration<IChangesTracker<TInstance>> Dummy<TInstance, TIdentifier>()
                where TInstance : class
            {
                return SingletonConfiguration<IChangesTracker<TInstance>, DummyChangesTracker<TInstance>>.Value;
            }
        }

        /// <summary>
        /// Builders describing how a collection is filled from items and how its items are
        /// enumerated.
        /// </summary>
        public static class ContentManager
        {
            /// <summary>
            /// Generic-collection content manager with no settings supplied here.
            /// </summary>
            public static IComponentConfiguration< IContentManager<TCollection, TItem>> ForGenericCollection<TCollection, TItem>()
                where TCollection : class
                where TItem : class
            {
                return new GenericContentManagerConfiguration<TCollection, TItem>();
            }

            /// <summary>
            /// fillCollection receives the collection, the items and the service provider.
            /// iterateCollection returns the items of a collection. Both delegates are assigned as
            /// given.
            /// </summary>
            public static IComponentConfiguration<IContentManager<TCollection, TItem>> Delegate<TCollection, TItem>(Action<TCollection, IEnumerable<TItem>, IPersistenceServiceProvider> fillCollection, Func<TCollection, IPersistenceServiceProvider, IEnumerable<TItem>> iterateCollection)
                where TCollection : class
                where TItem : class
            {
                return new DelegateContentManagerConfiguration<TCollection, TItem>()
                    {
                        FillCollectionAction = fillCollection,
                        IterateCollectionFunction = iterateCollection
                    };
            }
        }
        
        /// <summary>
        /// Builds the scalar provider that names the identifier field in a record.
        /// </summary>
        public static class IdentifierProvider
        {
            public static IComponentConfiguration<IIdentifierProvider<TIdentifier>> Scalar<TIdentifier>(string identifierFieldName)
            {
                // A null or empty field name throws before the configuration exists.
                if (string.IsNullOrEmpty(identifierFieldName)) throw new ArgumentNullException("identifierFieldName");

                return new ScalarIdentifierProviderConfiguration<TIdentifier>()
                {
                    IdentifierName = identifierFieldName
                };
            }
        }

        /// <summary>
        /// Builders for identifier extractors: a not-supported singleton or a delegate-based one.
        /// </summary>
        public static class IdentifierExtractor
        {
            /// <summary>
            /// Singleton keyed on NotSupportedIdentifierExtractor&lt;TInstance, TIdentifier&gt;,
            /// one value per type pair.
            /// </summary>
            public static IComponentConfiguration<IIdentifierExtractor<TInstance,TIdentifier>> NotSupported<TInstance,TIdentifier>()
                where TInstance : class
            {
                return SingletonConfiguration<IIdentifierExtractor<TInstance, TIdentifier>, NotSupportedIdentifierExtractor<TInstance, TIdentifier>>.Value;
            }

            /// <summary>
            /// Returns the concrete DelegateIdentifierExtractorConfiguration type, not the
            /// interface. getIdentifierFunc yields an IdentifierResult&lt;TIdentifier&gt; per
            /// instance.
            /// </summary>
            public static DelegateIdentifierExtractorConfiguration<TInstance, TIdentifier> Delegate<TInstance, TIdentifier>(Func<TInstance, IdentifierResult<TIdentifier>> getIdentifierFunc)
                where TInstance : class
            {
                if (getIdentifierFunc == null) throw new ArgumentNullException("getIdentifierFunc");

                return new DelegateIdentifierExtractorConfiguration<TInstance, TIdentifier>()
                {
                    GetIdentifierFunc = getIdentifierFunc
                };
            }
        }

        /// <summary>
        /// Builders for transfer managers that copy data between two instances of the same type.
        /// </summary>
        public static class TransferManager
        {
            public static IComponentConfiguration<ITransferManager<TInstance>> NotSupported<TInstance>()
                where TInstance : class
            {
                // Singleton keyed on NotSupportedTransferManager<TInstance>.
                return SingletonConfiguration<ITransferManager<TInstance>, NotSupportedTransferManager<TInstance>>.Value;
            }

            /// <summary>
            /// transferAction takes two instances of TInstance, the AttachOptions and the service
            /// provider. A null action throws.
            /// </summary>
            public static IComponentConfiguration<ITransferManager<TInstance>> Delegate<TInstance>(Action<TInstance, TInstance, AttachOptions,IPersistenceServiceProvider> transferAction)
                where TInstance : class
            {
                if (transferAction == null) throw new ArgumentNullException("transferAction");

                return new DelegateTransferManagerConfiguration<TInstance>()
                {
                    TransferDataAction = transferAction
                };
            }
        }

        /// <summary>
        /// Two singleton choices for how deleted collection items are found.
        /// </summary>
        public static class DeletedItemsRetriever
        {
            public static IComponentConfiguration<IDeletedItemsRetriever<TCollection, TItem>> NotSupported<TCollection, TItem>()
                where TCollection : class
                where TItem : class
            {
                // Singleton keyed on NotSupportedDeletedItemsRetriever for the collection and item
                // pair.
                return SingletonConfiguration<IDeletedItemsRetriever<TCollection, TItem>, NotSupportedDeletedItemsRetriever<TCollection, TItem>>.Value;
            }

            public static IComponentConfiguration<IDeletedItemsRetriever<TCollection, TItem>> Storage<TCollection, TItem>()
                where TCollection : class
                where TItem : class
            {
                // Singleton keyed on StorageDeletedItemsRetriever for the collection and item
                // pair.
                return SingletonConfiguration<IDeletedItemsRetriever<TCollection, TItem>, StorageDeletedItemsRetriever<TCollection, TItem>>.Value;
            }
        }

        /// <summary>
        /// Builders for data comparers that check an instance against a typed record.
        /// </summary>
        public static class DataComparer
        {
            public static IComponentConfiguration<IDataComparer<TInstance>> NotSupported<TInstance>()
                where TInstance : class
            {
                // Singleton keyed on NotSupportedDataComparer<TInstance>.
                return SingletonConfiguration<IDataComparer<TInstance>, NotSupportedDataComparer<TInstance>>.Value;
            }

            /// <summary>
            /// compareFunction gets the instance, an ITypedRecord and the provider, and returns a
            /// bool.
            /// </summary>
            public static IComponentConfiguration<IDataComparer<TInstance>> Delegate<TInstance>(Func<TInstance, ITypedRecord, IPersistenceServiceProvider, bool> compareFunction)
                where TInstance : class
            {
                if (compareFunction == null) throw new ArgumentNullException("compareFunction");

                return new DelegateDataComparerConfiguration<TInstance>()
                {
                    CompareFunction = compareFunction
                };
            }

            public static IComponentConfiguration<IDataComparer<TInstance>> Pessimistic<TInstance>()
                where TInstance : class
            {
                // Singleton keyed on PessimisticDataComparer<TInstance>.
                return SingletonConfiguration<IDataComparer<TInstance>, PessimisticDataComparer<TInstance>>.Value;
            }
        }

        /// <summary>
        /// Builders for mapper configurations and for the individual MapperElement entries they are
        /// composed from.
        /// </summary>
        public static class Mapper
        {
            /// <summary>
            /// Used mapper to map instance to Record. Identifier is read from database.
            /// </summary>
            public static IComponentConfiguration<IMapper<TInstance>> CompositeWithAutoId<TInstance, TIdentifier>(params MapperElement<TInstance>[] elements)
                where TInstance : class
            {
                // Unlike CompositeMapper, an empty elements array is rejected here as well as
                // null.
                if (elements == null || elements.Length == 0) throw new ArgumentNullException("elements");

                // The identifier is read from a field literally named "orig__oid". That element is
                // always appended after the caller's elements.
                ReadIdentifier<TInstance, TIdentifier> readId = new ReadIdentifier<TInstance, TIdentifier>()
                {
                    Name = "orig__oid"
                };

                // ToList makes a new list, so appending readId leaves the caller's params array
                // unchanged.
                List<MapperElement<TInstance>> list = elements.ToList();
                list.Add(readId);

                return new CompositeMapperConfiguration<TInstance>()
                {
                    Elements = list
                };
            }

            /// <summary>
            /// Used mapper to map instance to Record.
            /// </summary>
            public static IComponentConfiguration<IMapper<TInstance>> CompositeMapper<TInstance>(params MapperElement<TInstance>[] elements)
                where TInstance : class
            {
                // Only null is rejected, so an empty elements array is accepted and stored as
                // given.
                if (elements == null) throw new ArgumentNullException("elements");
                
                return new CompositeMapperConfiguration<TInstance>()
                {
                    Elements = elements
                };
            }

            public static IComponentConfiguration<IMapper<TInstance>> FromPublicContract<TInstance>()
                where TInstance : class
            {
                // The mapper is produced entirely by the reflected contract of TInstance.
                Contract contract = TypeContract.GetPublicContract(typeof(TInstance));
                return contract.CreateMapper<TInstance>();
            }

            public static IComponentConfiguration<IMapper<TInstance>> FromPublicContractWithIdentifier<TInstance,TIdentifier>()
                where TInstance : class
            {
                // Like FromPublicContract, but asks the contract for a mapper that also covers an
                // identifier of type TIdentifier.
                Contract contract = TypeContract.GetPublicContract(typeof(TInstance));
                return contract.CreateMapperWithIdentifier<TInstance,TIdentifier>();
            }

            public static IComponentConfiguration<IMapper<TInstance>> Delegate<TInstance>(Func<TInstance, string, IPersistenceServiceProvider, object> getObjectData, Action<ITypedRecord, TInstance,IPersistenceServiceProvider> applyObjectData)
                where TInstance : class
            {
                // getObjectData returns an object given the instance, a string and the provider.
                // applyObjectData writes a typed record into an instance. Both are required.
                if (getObjectData == null) throw new ArgumentNullException("getObjectData");
                if (applyObjectData == null) throw new ArgumentNullException("applyObjectData");

                return new DelegateMapperConfiguration<TInstance>()
                {
                    GetObjectDataFunction = getObjectData,
                    ApplyObjectDataFunction = applyObjectData
                };
            }

            /// <summary>
            /// Creates property mapping elements.
            /// </summary>
            public static MapperElement<TInstance> Value<TInstance, TValue>(string name, ITypedAccessor<TInstance, TValue> accessor)
                where TInstance : class
            {
                // Both the name and the accessor are required before the element kind is chosen.
                if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
                if (accessor == null) throw new ArgumentNullException("accessor");

                // Enum value types get an EnumValue element, and all others get the generic Value
                // element. The full namespace is needed because inside this class the simple name
                // Value refers to this method.
                if (typeof(TValue).IsEnum) return new EnumValue<TInstance, TValue>(name, accessor);
                else return new OverStore.Configuration.Mapping.Elements.Value<TInstance, TValue>(name, accessor);
            }

            /// <summary>
            /// Creates property mapping elements.
            /// </summary>
            public static MapperElement<TInstance> Value<TInstance, TValue>(string name)
                where TInstance : class
            {
                // The name serves both as the mapped field name and as the property read by
                // PropertyAccessor. For example, "Price" maps a Price property to a Price field.
                return Value<TInstance, TValue>(name, new PropertyAccessor<TInstance, TValue>(name));
            }

            /// <summary>
            /// Creates reference property mapping elements.
            /// </summary>
            public static MapperElement<TInstance> Reference<TInstance, TReference, TReferenceIdentifier>(string name, ITypedAccessor<TInstance, TReference> referenceAccessor)
                where TInstance : class
                where TReference : class
            {
                // A reference element needs a name and an accessor. TReferenceIdentifier is passed
                // through to the element type.
                if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
                if (referenceAccessor == null) throw new ArgumentNullException("referenceAccessor");

                // Fully qualified because the method name Reference would otherwise be found
                // instead of the element type.
                return new OverStore.Configuration.Mapping.Elements.Reference<TInstance, TReference, TReferenceIdentifier>(name, referenceAccessor);
            }

            /// <summary>
            /// Creates mapping element for instance id read.
            /// </summary>
            public static MapperElement<TInstance> ReadId<TInstance, TIdentifier>(string idFieldName)
                where TInstance : class
            {
                // Builds the same ReadIdentifier element that CompositeWithAutoId appends, but
                // with a caller-chosen field name.
                if (string.IsNullOrEmpty(idFieldName)) throw new ArgumentNullException("idFieldName");

                return new OverStore.Configuration.Mapping.Elements.ReadIdentifier<TInstance, TIdentifier>()
                {
                    Name = idFieldName
                };
            }

            /// <summary>
            /// Creates identifier predicate based on identifier column name.
            /// </summary>
            public static MapperElement<TInstance> UpdateId<TInstance, TIdentifier>(string idFieldName)
                where TInstance : class
            {
                // idFieldName goes to the UpdateIdentifier constructor instead of an initializer.
                // A null or empty name throws first.
                if (string.IsNullOrEmpty(idFieldName)) throw new ArgumentNullException("idFieldName");

                return new UpdateIdentifier<TInstance, TIdentifier>(idFieldName);
            }
        }

        /// <summary>
        /// Builds Table schemas from a name and column list, for use with CommandSet.FromTable or
        /// FromSqlTable.
        /// </summary>
        public static class SqlTable
        {
            /// <summary>
            /// Create table object model.
            /// </summary>
            public static Table CreateTable(string name, params ColumnBase[] columns)
            {
                // The name must be non-null and non-empty.
                if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
                // A null array or a call with no columns throws ArgumentNullException.
                if (columns == null || columns.Length == 0) throw new ArgumentNullException("columns");
                // A null entry in an otherwise non-empty array throws ArgumentException naming
                // columns, a separate case from the empty or null array above.
                if (columns.Any(c => c == null)) throw new ArgumentException("Columns should'nt contains values.", "columns");

                return new Table()
                {
                    Name = name,
                    Columns = columns
                };
            }
        }
    }
}
