using System;
using OverStore.Configuration.Mapping;
using OverStore.Configuration.ObjectReader.ReadVariants;
using OverStore.Configuration.Primitives;
using OverStore.Configuration.PublicContract;
using OverStore.Configuration.Storage;
using OverStore.Configuration.TableSchema;

namespace OverStore.Configuration.DefaultBuilder
{
    /// <summary>
    /// Expose handy methods to extend object readers configuration.
    /// </summary>
    public static class OverStoreObjectReaderExtension
    {
        /// <summary>
        /// Add non-default, more complex read variant configuration to object
        /// reader configuration.
        /// </summary>
        public static StorageObjectReaderConfiguration<TItem, TItemIdentifier> WithParameterizedReadVariant<TItem, TItemIdentifier, TParameter>(
            this StorageObjectReaderConfiguration<TItem, TItemIdentifier> readerConfiguration,
            IParameterizedReadVariantConfiguration<TItem, TParameter> readVariant)
            where TItem : class
            where TParameter : class
        {
            // Both arguments must be non-null. The variant is added to the reader's collection, so
            // calling twice with the same variant adds it twice.
            if (readerConfiguration == null)
                throw new ArgumentNullException("readerConfiguration");
            if (readVariant == null)
                throw new ArgumentNullException("readVariant");

            //add variant to the collection
            readerConfiguration.AddParameterizedReadVariantConfiguration(readVariant);
            // Returns the same reader so calls can be chained.
            return readerConfiguration;
        }

        /// <summary>
        /// Add non-parameterized read variant configuration to object 
        /// reader configuration.
        /// </summary>
        public static StorageObjectReaderConfiguration<TItem, TItemIdentifier> WithDefaultReadVariant<TItem, TItemIdentifier>(
            this StorageObjectReaderConfiguration<TItem, TItemIdentifier> readerConfiguration,
            IDefaultReadVariantConfiguration<TItem> readVariant)
            where TItem : class
        {
            // Replaces any default read variant that was already assigned. There is only one per
            // reader.
            if (readerConfiguration == null)
                throw new ArgumentNullException("readerConfiguration");
            if (readVariant == null)
                throw new ArgumentNullException("readVariant");

            //assign default read variant
            readerConfiguration.DefaultReadVariant = readVariant;

            return readerConfiguration;
        }

        /// <summary>
        /// Configures parameter mapper of parameterized read variant.
        /// </summary>
        public static ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter> WithParameterMapper<TItem, TItemIdentifier, TParameter>(
            this ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter> readVariant,
            IMapperConfiguration<TParameter> mapper)
            where TItem : class
            where TParameter : class
        {
            // Overwrites any parameter mapper set before and returns the same variant for
            // chaining.
            if (readVariant == null)
                throw new ArgumentNullException("readVariant");
            if (mapper == null)
                throw new ArgumentNullException("mapper");

            //configure mapper
            readVariant.ParameterMapper = mapper;
            return readVariant;
        }

        /// <summary>
        /// Configure command of parameterized read variant.
        /// </summary>
        public static ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter> WithCommand<TItem, TItemIdentifier, TParameter>(
            this ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter> readVariant,
            ICommandConfiguration command)
            where TItem : class
            where TParameter : class
        {
            // Overwrites any read command set before on the parameterized variant.
            if (readVariant == null)
                throw new ArgumentNullException("readVariant");
            if (command == null)
                throw new ArgumentNullException("command");

            //configure command
            readVariant.ReadCommand = command;
            return readVariant;
        }

        /// <summary>
        /// Configure command of default read variant.
        /// </summary>
        public static DefaultReadVariantConfiguration<TItem, TItemIdentifier> WithCommand<TItem, TItemIdentifier>(
                this DefaultReadVariantConfiguration<TItem, TItemIdentifier> readVariant,
                ICommandConfiguration command)
            where TItem : class
        {
            // Overwrites any read command set before on the default variant.
            if (readVariant == null)
                throw new ArgumentNullException("readVariant");
            if (command == null)
                throw new ArgumentNullException("command");

            //configure command
            readVariant.ReadCommand = command;
            return readVariant;
        }

        /// <summary>
        /// Configure sql-based command on based on object persistent contract. 
        /// Works only if
        /// TItem declares simple contract e.g. for classes declaring annotations.
        /// </summary>
        /// <remarks>
        /// This command can get data set for single object only. Right now function 
        /// is meant for test purposes only.
        /// </remarks>
        public static DefaultReadVariantConfiguration<TItem, TItemIdentifier> CommandFromPublicContract<TItem, TItemIdentifier>(
            this DefaultReadVariantConfiguration<TItem, TItemIdentifier> readVariant,
            string tableName, 
            string identifierName,
            SqlFormattingOptions options)
            where TItem : class
        {
            // Null and empty names are both rejected with ArgumentNullException.
            if (readVariant == null)
                throw new ArgumentNullException("readVariant");
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            if (options == null)
                throw new ArgumentNullException("options");
            if (String.IsNullOrEmpty(identifierName))
                throw new ArgumentNullException("identifierName");

            var type = typeof(TItem);
            // Generic types are rejected before the public contract is read from the type.
            if (type.IsGenericType)
                throw new InvalidOperationException(String.Format("Type {0} is generic. Unable to get table tableName for type", type));            
            var contract = TypeContract.GetPublicContract(type);

            var table = contract.CreateTable(tableName, identifierName);

            // The SQL depends on the current UseResultSetForObjectConstruction value. Set that
            // flag before calling this, because changing it afterwards does not rebuild the
            // command.
            var configuredVariant = readVariant.UseResultSetForObjectConstruction ?
                readVariant.WithCommand(AdoNet.SqlCommand(TableSqlBuilder.CreateSelectAllStatement(table, options))) :
                readVariant.WithCommand(AdoNet.SqlCommand(TableSqlBuilder.CreateSelectAllKeysStatement(table, options)));

            //this is actually only option which makes sense:
            configuredVariant.IdentifierProvider = New.Identifier.Scalar<TItemIdentifier>(identifierName);
            return configuredVariant;
        }
    }
}
