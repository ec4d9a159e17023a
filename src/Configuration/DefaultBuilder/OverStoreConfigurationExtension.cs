using System;
using System.Collections.Generic;
using OverStore.Configuration.ObjectReader;
using OverStore.Configuration.Repository;
using OverStore.Configuration.Storage;
using OverStore.Configuration.Repository.Depot.IdentifierGenerator;
using System.Collections.ObjectModel;

namespace OverStore.Configuration.DefaultBuilder
{
    /// <summary>
    /// Provides a set of extension methods for <c>OverStoreConfiguration</c>.
    /// </summary>
    /// <seealso cref="OverStoreConfiguration" />
    public static class OverStoreConfigurationExtension
    {
        /// <summary>
        /// Applies the initialization action to the specified instance.
        /// </summary>
        /// <typeparam name="T">The type of the value to initialize.</typeparam>
        /// <param name="value">The value to initialize.</param>
        /// <param name="initAction">The initialization action to apply to the value.</param>
        /// <returns>The initialized <paramref name="value">instance</paramref>.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>value</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when input <c>initAction</c> is null.</exception>
        public static T Init<T>(this T value, Action<T> initAction)
        {
            // ReferenceEquals is used so that the null check works for any T without a constraint;
            // a value type never fails this check.
            if (object.ReferenceEquals(value, null)) throw new ArgumentNullException("value");
            if (initAction == null) throw new ArgumentNullException("initAction");
            // The action changes the value in place; for a value type T the changes land on the
            // copy that is returned, so the caller must use the return value.
            initAction(value);
            return value;
        }

        /// <summary>
        /// Specifies the back-end storage configuration.
        /// </summary>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="adoNetDataSource">The back-end storage configuration source.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when input <c>adoNetDataSource</c> is null.</exception>
        public static OverStoreConfiguration ConnectToStorage(this OverStoreConfiguration configuration, IDataStorageConfiguration adoNetDataSource)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (adoNetDataSource == null) throw new ArgumentNullException("adoNetDataSource");
            configuration.DataStorage = adoNetDataSource;
            return configuration;
        }

        /// <summary>
        /// Specifies the ADO.NET database connection usage with the given connection string.
        /// </summary>
        /// <typeparam name="TDbConnection">The type, which implements <c>IDbConnection</c> to be used to communicate with the database.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="connectionString">The connection string to apply.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when input <c>connectionString</c> is null.</exception>
        public static OverStoreConfiguration ConnectToDatabase<TDbConnection>(this OverStoreConfiguration configuration, string connectionString) where TDbConnection : System.Data.IDbConnection
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            // An empty string is rejected as well as null, and both throw ArgumentNullException.
            if (String.IsNullOrEmpty(connectionString)) throw new ArgumentNullException("connectionString");
            AdoStorageConfiguration<TDbConnection> adoNetDataSource = new AdoStorageConfiguration<TDbConnection>() { ConnectionString = connectionString };
            // Goes through ConnectToStorage, so any data storage set earlier is replaced.
            return configuration.ConnectToStorage(adoNetDataSource);
        }

        /// <summary>
        /// Use specified logger.
        /// </summary>
        /// <param name="configuration">>The configuration to configure.</param>
        /// <param name="logger">The logger to use.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when input <c>logger</c> is null.</exception>
        public static OverStoreConfiguration WithLogger(this OverStoreConfiguration configuration, Logger.ILoggerConfiguration logger)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (logger == null) throw new ArgumentNullException("logger");
            configuration.Logger = logger;
            return configuration;
        }

        /// <summary>
        /// Use console logger.
        /// </summary>
        /// <param name="configuration">The configuration to configure.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        public static OverStoreConfiguration WithConsoleLogger(this OverStoreConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            // The same shared console logger configuration is used by every configuration that
            // calls this.
            return configuration.WithLogger(ConsoleLoggerConfiguration.Value);
        }
        /// <summary>
        /// Use specified repository.
        /// </summary>
        /// <typeparam name="TInstance">The identifiable repository-stored upper bound type.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="repository">The repository to use.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when input <c>repository</c> is null.</exception>
        public static OverStoreConfiguration WithRepository<TInstance>(this OverStoreConfiguration configuration, IRepositoryConfiguration<TInstance> repository) where TInstance : class
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (repository == null) throw new ArgumentNullException("repository");
            // Repositories are appended, not replaced; calling this twice for the same type adds
            // two entries.
            configuration.Repositories.Add(repository);
            return configuration;
        }

        /// <summary>
        /// Use specified object reader.
        /// </summary>
        /// <typeparam name="TItem">The type, which the object reader constructs.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="reader">The object reader to be used to construct the instances.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when input <c>reader</c> is null.</exception>
        public static OverStoreConfiguration WithObjectReader<TItem>(this OverStoreConfiguration configuration, IObjectReaderConfiguration<TItem> reader) where TItem : class
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (reader == null) throw new ArgumentNullException("reader");
            // Readers are appended; registering the same reader twice adds it twice.
            configuration.ObjectReaders.Add(reader);
            return configuration;
        }

        /// <summary>
        /// Use specified repository.
        /// </summary>
        /// <typeparam name="TItem">The type, which the repository is configured to store.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="reader">The object reader to be used to construct the instances.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when input <c>reader</c> is null.</exception>
        public static OverStoreConfiguration WithRepository<TItem>(this OverStoreConfiguration configuration, IObjectReaderConfiguration<TItem> reader) where TItem : class
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            if (reader == null) throw new ArgumentNullException("reader");
            // This overload registers an object reader, not a repository, and adds to the same
            // list as WithObjectReader.
            configuration.ObjectReaders.Add(reader);
            return configuration;
        }

        /// <summary>
        /// Use the object persistence redirection - persist <c>TRedirectToInstance</c>, but clients still use <c>TInstance</c> as an
        /// object of configured type.
        /// </summary>
        /// <remarks>
        /// <para>Very handy in case of OverStore integration with an ORM software.</para>
        /// <para>Normally the <c>TRedirectToInstance</c> type serves as object logical proxy with properties used to store only the instance references.
        /// When instance of <c>TInstance</c> has composite identifier, copy its identifier value to an corresponding identifier property which is used for an
        /// identifier construction.</para>
        /// </remarks>
        /// <typeparam name="TInstance">The identifiable repository-stored upper bound type of the URS to inject redirection into.</typeparam>
        /// <typeparam name="TIdentifier">The identifier type of the URS to inject redirection into. </typeparam>
        /// <typeparam name="TRedirectToInstance">The upper bound type of the instance the repository should store in place of <c>TInstance</c>.</typeparam>
        /// <typeparam name="TRedirectToIdentifier">The identifier type, which will instances of <c>TRedirectToInstance</c> be identifiable with.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <returns>The configuration instance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when input <c>configuration</c> is null.</exception>
        public static OverStoreConfiguration RedirectObjectPersistence<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>(this OverStoreConfiguration configuration)
            where TInstance : class
            where TRedirectToInstance : class, TInstance
            where TRedirectToIdentifier : TIdentifier
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
            // The constraints make TRedirectToInstance a subtype of TInstance and
            // TRedirectToIdentifier a subtype of TIdentifier, so stored objects can still be
            // handed out as TInstance.
            RedirectRepositoryConfiguration<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier> redirectRepository = new RedirectRepositoryConfiguration<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>();
            configuration.Repositories.Add(redirectRepository);
            return configuration;
        }

        /// <summary>
        /// Adds three collection repositories (List, Collection and Dictionary keyed by
        /// identifier), all filled by the same object reader. Every CreateStore overload calls this
        /// once, so registering the same TInstance twice also registers these collection types
        /// twice.
        /// </summary>
        private static OverStoreConfiguration AddCollectionStoragesInternally<TInstance, TIdentifier>(this OverStoreConfiguration configuration, IObjectReaderConfiguration<TInstance> reader) where TInstance : class
        {
            // List and Collection track changes by comparing against a dump; the dictionary
            // instead uses a delegate content manager, because its keys have to come from the
            // identifier registry.
            return configuration
                .WithRepository<List<TInstance>>(
                    OverStore.Configuration.Primitives.New.Repository.ForCollection<List<TInstance>>()
                    .WithPersister(
                    OverStore.Configuration.Primitives.New.Persister.ForCollection<List<TInstance>, TInstance>()
                    .WithChangesTracker(OverStore.Configuration.Primitives.New.ChangesTracker.Dump<List<TInstance>, TInstance>())
                    .WithContentReader(reader)))
                .WithRepository<Collection<TInstance>>(
                    OverStore.Configuration.Primitives.New.Repository.ForCollection<Collection<TInstance>>()
                    .WithPersister(
                    OverStore.Configuration.Primitives.New.Persister.ForCollection<Collection<TInstance>, TInstance>()
                    .WithChangesTracker(OverStore.Configuration.Primitives.New.ChangesTracker.Dump<Collection<TInstance>, TInstance>())
                    .WithContentReader(reader)))
                .WithRepository<Dictionary<TIdentifier, TInstance>>(
                    OverStore.Configuration.Primitives.New.Repository.ForCollection<Dictionary<TIdentifier, TInstance>>()
                    .WithPersister(
                    OverStore.Configuration.Primitives.New.Persister.ForCollection<Dictionary<TIdentifier, TInstance>, TInstance>()
                    .WithContentManager(new DelegateContentManagerConfiguration<Dictionary<TIdentifier, TInstance>, TInstance>()
                    {
                        FillCollectionAction = (collection, source, provider) =>
                        {
                            // Keys come from the registry of TInstance by TIdentifier, so the
                            // TIdentifier used here must match the one the object repository was
                            // registered with.
                            var reg = provider.GetRegistry<TInstance, TIdentifier>();
                            // The dictionary is cleared before filling, so reloading replaces its
                            // content instead of merging into it.
                            collection.Clear();
                            foreach (var item in source)
                            {
                                // Add throws if two items in the source resolve to the same
                                // identifier.
                                collection.Add(reg.GetIdentifier(item), item);
                            }
                        },
                        IterateCollectionFunction = (collection, provider) => collection.Values
                    })
                    .WithContentReader(reader)));
        }

        /// <summary>
        /// Use create configuration for the <c>TInstance</c> repository.
        /// </summary>
        /// <typeparam name="TInstance">The type, which the repository is configured to persist.</typeparam>
        /// <typeparam name="TIdentifier">The identifier type.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="tableName">The table name to use.</param>
        /// <param name="identifierPropertyName">>The property name which identifies the object instance uniquely. Also used as the table column name in the SQL statement.</param>
        /// <param name="performDeleteAsUpdate">Use this option if you want to use <see cref="OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet.IDeleteCommand" /> instructions to just update an object without really deleting it.</param>
        /// <param name="useResultsetForObjectConstruction">Use this option if you want to put the unit of work serialization into a sequential storage I/O. This enhances the performance.</param>
        /// <returns>The configuration instance.</returns>
        public static OverStoreConfiguration CreateStore<TInstance, TIdentifier>(this OverStoreConfiguration configuration, string tableName, string identifierPropertyName, bool performDeleteAsUpdate, bool useResultsetForObjectConstruction)
            where TInstance : class
        {
            // Empty strings are rejected too. Unlike the other overloads, configuration is not
            // checked here; a null configuration fails later in WithRepository.
            if (String.IsNullOrEmpty(tableName)) throw new ArgumentNullException("tableName");
            if (String.IsNullOrEmpty(identifierPropertyName)) throw new ArgumentNullException("identifierPropertyName");

            // The read command is formatted with SQL Server options whatever database connection
            // was configured. The reader is built once and shared by the object repository and all
            // three collection repositories.
            var reader = OverStore.Configuration.Primitives.New.Repository.Reader<TInstance, TIdentifier>()
                .WithDefaultReadVariant(
                OverStore.Configuration.Primitives.New.ReadVariant.Default<TInstance, TIdentifier>(identifierPropertyName, useResultsetForObjectConstruction)
                .CommandFromPublicContract(
                tableName,
                identifierPropertyName,
                OverStore.Configuration.TableSchema.SqlFormattingOptions.SqlServer));
            // Order matters: the object repository comes first, then the reader, then the
            // collection repositories that also use that reader.
            return configuration
                .WithRepository<TInstance>(
                    OverStore.Configuration.Primitives.New.Repository.ForObject<TInstance, TIdentifier>()
                    .WithDepot(OverStore.Configuration.Primitives.New.Depot.WithInternalKey<TInstance, TIdentifier>(identifierPropertyName))
                    .WithPersister(
                    OverStore.Configuration.Primitives.New.Persister.ForObject<TInstance>()
                    .WithChangesTracker(OverStore.Configuration.Primitives.New.ChangesTracker.Checksum<TInstance, TIdentifier>())
                    .WithMapper(OverStore.Configuration.Primitives.New.Mapper.FromPublicContractWithIdentifier<TInstance, TIdentifier>())
                    .WithCommands(OverStore.Configuration.Primitives.New.CommandSet.FromPublicContract<TInstance>(tableName, identifierPropertyName,
                    performDeleteAsUpdate))))
                .WithRepository<TInstance>(reader)
                .AddCollectionStoragesInternally<TInstance, TIdentifier>(reader);
        }

        /// <summary>
        /// Use create configuration for the <c>TInstance</c> repository. Use short version which provides sensible defaults.
        /// </summary>
        /// <typeparam name="TInstance">The type, which the repository is configured to persist.</typeparam>
        /// <typeparam name="TIdentifier">The identifier type.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="performDeleteAsUpdate">Use this option if you want to use <see cref="OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet.IDeleteCommand" /> instructions to just update an object without really deleting it.</param>
        /// <param name="useResultsetForObjectConstruction">Use this option if you want to put the unit of work serialization into a sequential storage I/O. This enhances the performance.</param>
        /// <returns>The configuration instance.</returns>
        /// <remarks>
        /// <para>
        /// Provides the following defaults:
        /// <list type="bullet">
        /// <item><description>Table name: <c>TInstance.Name</c></description></item>
        /// <item><description>Identifier property name: <c>Id</c></description></item>
        /// </list>
        /// </para>
        /// </remarks>
        public static OverStoreConfiguration CreateStore<TInstance, TIdentifier>(this OverStoreConfiguration configuration, bool performDeleteAsUpdate, bool useResultsetForObjectConstruction) where TInstance : class
        {
            // Defaults: the table is the short type name without a namespace, and the identifier
            // column is "Id". For a class Customer this gives table "Customer" and column "Id".
            return configuration.CreateStore<TInstance, TIdentifier>(typeof(TInstance).Name, "Id", performDeleteAsUpdate, useResultsetForObjectConstruction);
        }

        /// <summary>
        /// Use create configuration for the <c>TInstance</c> repository.
        /// </summary>
        /// <typeparam name="TInstance">The type, which the repository is configured to persist.</typeparam>
        /// <typeparam name="TIdentifier">The identifier type.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="createWithIdentifier">The constructor of <c>TInstance</c> with an identifier <c>TIdentifier</c>.</param>
        /// <param name="identifierGenerator">The identifier generator.</param>
        /// <param name="applyObjectData">The delegate which applies the <c>IRecord</c> data to the object instance.</param>
        /// <param name="getObjectData">The delegate which returns a default value on the object instance for the given storage property.</param>
        /// <param name="identifierPropertyName">The property name which identifies the object instance uniquely. Also used as the table column name in the SQL statement.</param>
        /// <param name="tableName">The table name to use.</param>
        /// <param name="performDeleteAsUpdate">Use this option if you want to use <see cref="OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet.IDeleteCommand" /> instructions to just update an object without really deleting it.</param>
        /// <param name="useResultsetForObjectConstruction">Use this option if you want to put the unit of work serialization into a sequential storage I/O. This enhances the performance.</param>
        /// <returns>The configuration instance.</returns>
        public static OverStoreConfiguration CreateStore<TInstance, TIdentifier>(this OverStoreConfiguration configuration, Func<TIdentifier, TInstance> createWithIdentifier, IIdentifierGeneratorConfiguration<TInstance, TIdentifier> identifierGenerator, Action<Runtime.Storage.IRecord, TInstance, Runtime.PersistenceServiceProvider.IPersistenceServiceProvider> applyObjectData, Func<TInstance, string, Runtime.PersistenceServiceProvider.IPersistenceServiceProvider, object> getObjectData, string identifierPropertyName, string tableName, bool performDeleteAsUpdate, bool useResultsetForObjectConstruction)
            where TInstance : class
        {
            // Every delegate and name is checked before anything is added, so a bad argument
            // leaves the configuration unchanged.
            if (createWithIdentifier == null) throw new ArgumentNullException("createWithIdentifier");
            if (String.IsNullOrEmpty(tableName)) throw new ArgumentNullException("tableName");
            if (identifierGenerator == null) throw new ArgumentNullException("identifierGenerator");
            if (applyObjectData == null) throw new ArgumentNullException("applyObjectData");
            if (getObjectData == null) throw new ArgumentNullException("getObjectData");
            if (String.IsNullOrEmpty(identifierPropertyName)) throw new ArgumentNullException("identifierPropertyName");

            var reader = OverStore.Configuration.Primitives.New.Repository.Reader<TInstance, TIdentifier>()
                .WithDefaultReadVariant(
                OverStore.Configuration.Primitives.New.ReadVariant.Default<TInstance, TIdentifier>(identifierPropertyName, useResultsetForObjectConstruction)
                .CommandFromPublicContract(
                tableName,
                identifierPropertyName,
                OverStore.Configuration.TableSchema.SqlFormattingOptions.SqlServer));
            // The depot is built from the caller's constructor delegate and identifier generator
            // instead of an internal key property, and the mapper is built from the caller's
            // delegates instead of public properties.
            return configuration
                .WithRepository<TInstance>(
                    OverStore.Configuration.Primitives.New.Repository.ForObject<TInstance, TIdentifier>()
                    .WithDepot(new FunctionalDepotConfiguration<TInstance, TIdentifier>()
                    {
                        CreateWithIdentifierFunction = createWithIdentifier,
                        IdentifierGenerator = identifierGenerator
                    })
                    .WithPersister(
                    OverStore.Configuration.Primitives.New.Persister.ForObject<TInstance>()
                    .WithChangesTracker(OverStore.Configuration.Primitives.New.ChangesTracker.Checksum<TInstance, TIdentifier>())
                    .WithMapper(new DelegateMapperConfiguration<TInstance>()
                    {
                        ApplyObjectDataFunction = applyObjectData,
                        GetObjectDataFunction = getObjectData
                    })
                    .WithCommands(OverStore.Configuration.Primitives.New.CommandSet.FromPublicContract<TInstance>(tableName, identifierPropertyName,
                    performDeleteAsUpdate))))
                .WithRepository<TInstance>(reader)
                .AddCollectionStoragesInternally<TInstance, TIdentifier>(reader);
        }

        /// <summary>
        /// Use create configuration for the <c>TInstance</c> repository with indirect change tracking.
        /// </summary>
        /// <typeparam name="TInstance">The type, which the repository is configured to persist.</typeparam>
        /// <typeparam name="TIdentifier">The identifier type.</typeparam>
        /// <typeparam name="TState">Type of the <c>TInstance</c> dump.</typeparam>
        /// <param name="configuration">The configuration to configure.</param>
        /// <param name="createWithIdentifier">The constructor of <c>TInstance</c> with an identifier <c>TIdentifier</c>.</param>
        /// <param name="nextIdentifier">The functional identifier generator.</param>
        /// <param name="applyObjectData">The delegate which applies the <c>IRecord</c> data to the object instance.</param>
        /// <param name="getObjectData">The delegate which returns a default value on the object instance for the given storage property.</param>
        /// <param name="getObjectDump">
        /// The delegate which returns <typeparamref name="TState">the object state</typeparamref>.
        /// </param>
        /// <param name="identifierPropertyName">The property name which identifies the object instance uniquely. Also used as the table column name in the SQL statement.</param>
        /// <param name="tableName">The table name to use.</param>
        /// <param name="performDeleteAsUpdate">Use this option if you want to use <see cref="OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet.IDeleteCommand" /> instructions to just update an object without really deleting it.</param>
        /// <param name="useResultsetForObjectConstruction">Use this option if you want to put the unit of work serialization into a sequential storage I/O. This enhances the performance.</param>
        /// <returns>The configuration instance.</returns>
        public static OverStoreConfiguration CreateStore<TInstance, TIdentifier, TState>(this OverStoreConfiguration configuration, Func<TIdentifier, TInstance> createWithIdentifier, Func<TInstance, TIdentifier, TIdentifier> nextIdentifier, Action<Runtime.Storage.IRecord, TInstance, Runtime.PersistenceServiceProvider.IPersistenceServiceProvider> applyObjectData, Func<TInstance, string, Runtime.PersistenceServiceProvider.IPersistenceServiceProvider, object> getObjectData, Func<TInstance, TState> getObjectDump, string identifierPropertyName, string tableName, bool performDeleteAsUpdate, bool useResultsetForObjectConstruction)
            where TInstance : class
            where TState : IEquatable<TState>
        {
            // All arguments are checked before any registration, so a failure adds no
            // repositories.
            if (createWithIdentifier == null) throw new ArgumentNullException("createWithIdentifier");
            if (String.IsNullOrEmpty(tableName)) throw new ArgumentNullException("tableName");
            if (nextIdentifier == null) throw new ArgumentNullException("nextIdentifier");
            if (applyObjectData == null) throw new ArgumentNullException("applyObjectData");
            if (getObjectData == null) throw new ArgumentNullException("getObjectData");
            if (String.IsNullOrEmpty(identifierPropertyName)) throw new ArgumentNullException("identifierPropertyName");
            if (getObjectDump == null) throw new ArgumentNullException("getObjectDump");

            var reader = OverStore.Configuration.Primitives.New.Repository.Reader<TInstance, TIdentifier>()
                .WithDefaultReadVariant(
                OverStore.Configuration.Primitives.New.ReadVariant.Default<TInstance, TIdentifier>(identifierPropertyName, useResultsetForObjectConstruction)
                .CommandFromPublicContract(
                tableName,
                identifierPropertyName,
                OverStore.Configuration.TableSchema.SqlFormattingOptions.SqlServer));
            // Changes are tracked by comparing TState snapshots from getObjectDump, which is why
            // TState must be IEquatable.
            return configuration
                .WithRepository<TInstance>(
                    OverStore.Configuration.Primitives.New.Repository.ForObject<TInstance, TIdentifier>()
                    .WithDepot(new FunctionalDepotConfiguration<TInstance, TIdentifier>()
                    {
                        CreateWithIdentifierFunction = createWithIdentifier,
                        IdentifierGenerator = OverStore.Configuration.Primitives.New.IdGenerator.Functional<TInstance, TIdentifier>(nextIdentifier, default(TIdentifier))
                    })
                    .WithPersister(
                    OverStore.Configuration.Primitives.New.Persister.ForObject<TInstance>()
                    .WithChangesTracker(OverStore.Configuration.Primitives.New.ChangesTracker.Functional<TInstance, TIdentifier, TState>(getObjectDump))
                    .WithMapper(new DelegateMapperConfiguration<TInstance>()
                    {
                        ApplyObjectDataFunction = applyObjectData,
                        GetObjectDataFunction = getObjectData
                    })
                    .WithCommands(OverStore.Configuration.Primitives.New.CommandSet.FromPublicContract<TInstance>(tableName, identifierPropertyName,
                    performDeleteAsUpdate))))
                .WithRepository<TInstance>(reader)
                .AddCollectionStoragesInternally<TInstance, TIdentifier>(reader);
        }
    }
}
