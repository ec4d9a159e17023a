/*
 * Static factories that build configuration objects for the persistence components: ADO.NET
 * commands, loggers, tables, table mappings, identifier generators, depots, change trackers,
 * identifier providers, callback managers, mappers and command sets. Most factories check their
 * arguments first, throwing ArgumentNullException for null delegates and for null or empty
 * strings, and then return a newly initialized configuration object. The logger, Guid-generator
 * and reflection-mapper factories instead return the Value of a SingletonConfiguration. Some
 * factories build on others: both Depot.WithInternalKey overloads get their identifier generator
 * from IdentifierGenerator.InstanceGeneratedIdentifiers, which reads the identifier already stored
 * on the instance.
 */
using System;
using System.Data;
using System.Linq;
using OverStore.Configuration.ComponentModel;
using OverStore.Configuration.ObjectRepository;
using OverStore.Configuration.ObjectRepository.Accessors;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Configuration.ObjectRepository.ChangesTracker;
using OverStore.Configuration.ObjectRepository.CommandSet;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Configuration.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Configuration.ObjectRepository.IdentifierProvider;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.Storage;
using OverStore.Runtime.Logger;
using OverStore.Runtime.ObjectRepository.Accessors;
using OverStore.Runtime.ObjectRepository.ChangesTracker;
using OverStore.Runtime.ObjectRepository.CommandSet;
using OverStore.Runtime.ObjectRepository.Depot;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;
using OverStore.Sql.TableSchema;

namespace OverStore.Configuration.Components
{
    public static class Component
    {
        /// <summary>
        /// Both factories set CommandType.Text. They differ only in the result type: read commands
        /// fix it, while write commands let the caller choose it or use a default.
        /// </summary>
        public static class AdoCommand
        {
            /// <summary>
            /// Read commands always expect a data-reader result set; only the SQL text varies.
            /// </summary>
            public static AdoNetCommandConfiguration ReadCommand(string sql)
            {
                if (string.IsNullOrEmpty(sql))
                    throw new ArgumentNullException("sql");

                return new AdoNetCommandConfiguration
                {
                    CommandType = CommandType.Text,
                    Sql = sql,
                    ResultType = AdoCommandResultType.DataReaderResultSet
                };
            }

            /// <summary>
            /// Rejects null or empty SQL; resultType is taken as given.
            /// </summary>
            public static AdoNetCommandConfiguration WriteCommand(string sql, AdoCommandResultType resultType)
            {
                if (string.IsNullOrEmpty(sql))
                    throw new ArgumentNullException("sql");

                return new AdoNetCommandConfiguration
                {
                    Sql = sql,
                    ResultType = resultType,
                    CommandType = CommandType.Text
                };
            }

            /// <summary>
            /// When no result type is given, write commands default to OutputParameters. The SQL
            /// check is done by the two-argument overload.
            /// </summary>
            public static AdoNetCommandConfiguration WriteCommand(string sql)
            {
                return
                    WriteCommand(
                        sql,
                        AdoCommandResultType.OutputParameters);
            }
        }

        public static class Logger
        {
            /// <summary>
            /// Each logger factory takes no arguments and returns the Value of a
            /// SingletonConfiguration for that logger type.
            /// </summary>
            public static IComponentConfiguration<ILogger> ToConsole()
            {
                return SingletonConfiguration<ILogger, ConsoleLogger>.Value;
            }

            public static IComponentConfiguration<ILogger> Debug()
            {
                return SingletonConfiguration<ILogger, DebugLogger>.Value;
            }

            public static IComponentConfiguration<ILogger> Dummy()
            {
                return SingletonConfiguration<ILogger, DummyLogger>.Value;
            }
        }

        /// <summary>
        /// Rejects a null or empty name; the returned Table has only its Name set.
        /// </summary>
        public static Table CreateTable(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            return new Table {Name = name};
        }

        /// <summary>
        /// Only the table name is set here. Keys, columns, readers and callbacks are added to the
        /// configuration afterwards, for example through TableMappingRepositoryStep.
        /// </summary>
        public static TableMappingRepositoryConfiguration<TInstance, TIdentifier> MapClassToTable<TInstance, TIdentifier>(string tableName) where TInstance : class
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");

            return new TableMappingRepositoryConfiguration<TInstance, TIdentifier>
            {
                Table = tableName,
            };
        }

        public static class IdentifierGenerator
        {
            /// <summary>
            /// Takes no arguments and returns the Value of a SingletonConfiguration for the Guid
            /// generator.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, System.Guid>> Guid<TInstance>() where TInstance : class
            {
                return SingletonConfiguration<IIdentifierGenerator<TInstance, System.Guid>, GuidGenerator<TInstance>>.Value;
            }

            /// <summary>
            /// Only an increment of zero is rejected, and it throws ArgumentException rather than
            /// ArgumentNullException. Negative increments and any starting value are accepted.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, int>> Seq<TInstance>(int startingValue, int increment) where TInstance : class
            {
                if (increment == 0)
                    throw new ArgumentException("Increment should be different than zero.");

                return new SequentialGeneratorConfiguration<TInstance>
                {
                    StartingValue = startingValue,
                    Increment = increment,
                };
            }

            /// <summary>
            /// The delegate receives the instance and a current identifier and returns the next
            /// identifier; startingValue is stored as given.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> Delegate<TInstance, TIdentifier>(
                Func<TInstance, TIdentifier, TIdentifier> nextIdentifier, TIdentifier startingValue) where TInstance : class
            {
                if (nextIdentifier == null)
                    throw new ArgumentNullException("nextIdentifier");

                return new DelegateGeneratorConfiguration<TInstance, TIdentifier>
                {
                    NextIdentifierFunc = nextIdentifier,
                    StartingValue = startingValue
                };
            }

            /// <summary>
            /// Same as the overload above, except that StartingValue is not set and keeps the
            /// configuration's default.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> Delegate<TInstance, TIdentifier>(
                Func<TInstance, TIdentifier, TIdentifier> nextIdentifier) where TInstance : class
            {
                if (nextIdentifier == null)
                    throw new ArgumentNullException("nextIdentifier");

                return new DelegateGeneratorConfiguration<TInstance, TIdentifier>
                {
                    NextIdentifierFunc = nextIdentifier,
                };
            }

            /// <summary>
            /// Creates identifier generator configuration which treats given key property (called identifier) as extractable for instance.
            /// </summary>
            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> InstanceGeneratedIdentifiers<TInstance, TIdentifier>(string propertyName) where TInstance : class
            {
                // Rejects a null or empty property name before a PropertyAccessor is built from
                // it.
                if (string.IsNullOrEmpty(propertyName))
                    throw new ArgumentNullException("propertyName");

                // NextIdAccessor adapts a plain getter to the (instance, identifier) signature
                // that NextIdentifierFunc expects.
                var key = new NextIdAccessor<TInstance, TIdentifier>(new PropertyAccessor<TInstance, TIdentifier>(propertyName));

                return
                    new DelegateGeneratorConfiguration<TInstance, TIdentifier>
                    {
                        NextIdentifierFunc = key.GetIdentifier,
                    };
            }

            public static IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> InstanceGeneratedIdentifiers<TInstance, TIdentifier>(
                ITypedAccessor<TInstance, TIdentifier> identifierAccessor) where TInstance : class
            {
                // Same as the property-name overload, but takes an accessor that the caller has
                // already built.
                if (identifierAccessor == null)
                    throw new ArgumentNullException("identifierAccessor");

                var key = new NextIdAccessor<TInstance, TIdentifier>(identifierAccessor);

                return
                    new DelegateGeneratorConfiguration<TInstance, TIdentifier>
                    {
                        NextIdentifierFunc = key.GetIdentifier,
                    };
            }

            /// <summary>
            /// GetIdentifier ignores its second argument and returns whatever value the accessor
            /// currently reads from the instance. The resulting generator therefore yields the
            /// instance's existing key instead of computing a new one.
            /// </summary>
            private sealed class NextIdAccessor<TInstance, TIdentifier> where TInstance : class
            {
                private readonly ITypedAccessor<TInstance, TIdentifier> _IdentifierAccessor;

                public NextIdAccessor(ITypedAccessor<TInstance, TIdentifier> identifierAccessor)
                {
                    _IdentifierAccessor = identifierAccessor;
                }

                public TIdentifier GetIdentifier(TInstance instance, TIdentifier unused)
                {
                    return _IdentifierAccessor.GetValue(instance);
                }
            }
        }

        public static class Depot
        {
            /// <summary>
            /// getKeyFunc is wrapped in an ExpressionAccessor whose setter does nothing, so the key
            /// can be read through it but not written. StoreIdentifierCopy is not set by this
            /// overload.
            /// </summary>
            public static IComponentConfiguration<IDepot<TInstance, TIdentifier>> WithInternalKey<TInstance, TIdentifier>(
                Func<TInstance, TIdentifier> getKeyFunc, Func<TInstance> createInstance) where TInstance : class
            {
                if (getKeyFunc == null)
                    throw new ArgumentNullException("getKeyFunc");

                if (createInstance == null)
                    throw new ArgumentNullException("createInstance");

                // Unlike the property-name overload, instances come from the caller's
                // createInstance delegate instead of Activator.
                return new DelegateDepotConfiguration<TInstance, TIdentifier>
                       {
                           CreateInstanceFunction = createInstance,
                           IdentifierGenerator =
                               Component.IdentifierGenerator.InstanceGeneratedIdentifiers<TInstance, TIdentifier>(
                                   new ExpressionAccessor<TInstance, TIdentifier>(getKeyFunc, (_inst, _val) =>
                                                                                              {    /* ignore silently */ }))
                       };
            }

            /// <summary>
            /// Creates configuration builder’s parameters for identifier belonging to instance with specified <see cref="Type"/>.
            /// </summary>
            /// <param name="propertyName">
            /// Name of property used as identifier. Must have both getter and setter.
            /// Must be of type TIdentifier.
            /// </param>
            public static IComponentConfiguration<IDepot<TInstance, TIdentifier>> WithInternalKey<TInstance, TIdentifier>(
                string propertyName) where TInstance : class
            {
                // Rejects a null or empty property name before the accessor is built.
                if (string.IsNullOrEmpty(propertyName))
                    throw new ArgumentNullException("propertyName");

                // One PropertyAccessor does both jobs: its SetValue becomes StoreIdentifierCopy,
                // and its getter feeds the identifier generator. Reading and writing the key
                // therefore go through the same property.
                var identifierAccessor = new PropertyAccessor<TInstance, TIdentifier>(propertyName);

                return new DelegateDepotConfiguration<TInstance, TIdentifier>
                       {
                           StoreIdentifierCopy = identifierAccessor.SetValue,
                           CreateInstanceFunction = Activator.CreateInstance<TInstance>,
                           IdentifierGenerator =
                               Component.IdentifierGenerator.InstanceGeneratedIdentifiers<TInstance, TIdentifier>(
                                   identifierAccessor)
                       };
            }

            /// <summary>
            /// Uses int identifiers from a SequentialGeneratorConfiguration with its default
            /// settings, and a StoreIdentifierCopy that does nothing. Instances are created through
            /// Activator.CreateInstance&lt;TInstance&gt;.
            /// </summary>
            public static IComponentConfiguration<IDepot<TInstance, int>> Auto<TInstance>() where TInstance : class
            {
                return new DelegateDepotConfiguration<TInstance, int>
                       {
                           StoreIdentifierCopy = (o, i) =>
                                                 {    /* ignore silently */ },
                           CreateInstanceFunction = Activator.CreateInstance<TInstance>,
                           IdentifierGenerator = new SequentialGeneratorConfiguration<TInstance>()
                       };
            }

            /// <summary>
            /// Creates configuration builder’s parameters for the specified delegates and identifier generator.
            /// </summary>
            public static IComponentConfiguration<IDepot<TInstance, TIdentifier>> Delegate<TInstance, TIdentifier>(
                Func<TInstance> createInstance,
                Action<TInstance, TIdentifier> applyIdentifierAction,
                IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> idGenerator) where TInstance : class
            {
                // All three arguments are required here, whereas the delegate overload of
                // WithInternalKey never sets StoreIdentifierCopy.
                if (createInstance == null)
                    throw new ArgumentNullException("createInstance");

                if (applyIdentifierAction == null)
                    throw new ArgumentNullException("applyIdentifierAction");

                if (idGenerator == null)
                    throw new ArgumentNullException("idGenerator");

                return
                    new DelegateDepotConfiguration<TInstance, TIdentifier>
                    {
                        CreateInstanceFunction = createInstance,
                        StoreIdentifierCopy = applyIdentifierAction,
                        IdentifierGenerator = idGenerator
                    };
            }
        }

        public static class InstanceChangesTracker
        {
            public static IComponentConfiguration<IChangesTracker<TInstance>> Checksum<TInstance, TIdentifier>(params string[] columns)
                where TInstance : class
            {
                // Throws ArgumentNullException for a null array, an empty array or any null
                // element. For example, ("Name", null) throws, while ("Name", "") passes because
                // empty strings are not checked.
                if (columns == null || columns.Length == 0 || columns.Any(c => ReferenceEquals(c, null)))
                    throw new ArgumentNullException("columns");

                return new ChecksumObjectChangesTrackerConfiguration<TInstance, TIdentifier>
                       {
                           Columns = columns
                       };
            }

            /// <summary>
            /// The IEquatable constraint requires the state type to support typed equality
            /// comparison.
            /// </summary>
            public static IComponentConfiguration<IChangesTracker<TInstance>> Delegate<TInstance, TIdentifier, TState>(Func<TInstance, TState> getStateFunc)
                where TInstance : class
                where TState : IEquatable<TState>
            {
                if (getStateFunc == null)
                    throw new ArgumentNullException("getStateFunc");

                return new DelegateChangesTrackerConfiguration<TInstance, TIdentifier, TState>
                       {
                           GetStateFunc = getStateFunc
                       };
            }
        }

        public static class IdentifierProvider
        {
            /// <summary>
            /// Rejects a null delegate; the delegate is stored as ProvideIdentifier.
            /// </summary>
            public static IComponentConfiguration<IIdentifierProvider<TIdentifier>> Delegate<TIdentifier>(
                Func<TypedRecord, TIdentifier> provideIdentifier)
            {
                if (ReferenceEquals(provideIdentifier, null))
                    throw new ArgumentNullException("provideIdentifier");

                return new DelegateIdentifierProviderConfiguration<TIdentifier>
                       {
                           ProvideIdentifier = provideIdentifier
                       };
            }
        }

        public static class CallbackManager
        {
            /// <summary>
            /// Returns a new, empty configuration for the caller to fill in; there are no arguments
            /// to check.
            /// </summary>
            public static DelegateCallbackManagerConfiguration<TInstance> Delegate<TInstance>() where TInstance : class
            {
                return new DelegateCallbackManagerConfiguration<TInstance>();
            }
        }

        public static class Mapper
        {
            public static IComponentConfiguration<IMapper<TInstance>> Delegate<TInstance>(
                Func<TInstance, string, IRegistry, object> getObjectData,
                Action<TypedRecord, TInstance, IRegistry> applyObjectData)
                where TInstance : class
            {
                // Both delegates are required; neither is ever left null in the returned
                // configuration.
                if (getObjectData == null)
                    throw new ArgumentNullException("getObjectData");

                if (applyObjectData == null)
                    throw new ArgumentNullException("applyObjectData");

                return new DelegateMapperConfiguration<TInstance>
                       {
                           GetObjectDataFunction = getObjectData,
                           ApplyObjectDataFunction = applyObjectData
                       };
            }

            /// <summary>
            /// Takes no arguments and returns the Value of a SingletonConfiguration for
            /// ReflectionMapper.
            /// </summary>
            public static IComponentConfiguration<IMapper<TInstance>> Reflection<TInstance>() where TInstance : class
            {
                return SingletonConfiguration<IMapper<TInstance>, ReflectionMapper<TInstance>>.Value;
            }
        }

        public static class CommandSet
        {
            public static TableCommandSetConfiguration FromTable(Table table, bool performDeleteAsUpdate)
            {
                // Only the table is checked; performDeleteAsUpdate is copied as it is.
                if (table == null)
                    throw new ArgumentNullException("table");

                return new TableCommandSetConfiguration
                       {
                           PerformDeleteAsUpdate = performDeleteAsUpdate,
                           TableSchema = table
                       };
            }
        }
    }
}
