using System;
using OverStore.Configuration.IdentifierProvider;
using OverStore.Configuration.ObjectReader.ReadVariants;
using OverStore.Configuration.Primitives;
using OverStore.Configuration.Storage;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.ObjectReader.ReadVariants;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes non-parameterized read variant configuration.
    /// </summary>
    public class DefaultReadVariantConfiguration<TItem, TItemIdentifier> : IDefaultReadVariantConfiguration<TItem>, ISupportValidation
        where TItem : class
    {
        #region Constructor(s)
        /// <summary>
        /// Creates new instance of non-parameterized read variant
        /// </summary>
        public DefaultReadVariantConfiguration()
        {
            // Defaults to building the object from the whole result set and to a scalar identifier
            // read from a column named "Id". Both can be replaced after construction.
            UseResultSetForObjectConstruction = true;
            IdentifierProvider = New.Identifier.Scalar<TItemIdentifier>("Id");
        }
        #endregion

        #region Other properties
        /// <summary>
        /// Gets or sets flag indicated is the whole result set used for object construction or only 
        /// the first row.
        /// </summary>
        public bool UseResultSetForObjectConstruction
        { get; set; }
        /// <summary>
        /// Gets or sets read command used to get object.
        /// </summary>
        public ICommandConfiguration ReadCommand
        { get; set; }
        /// <summary>
        /// Gets or sets identifier provider used to identify object.
        /// </summary>
        public IIdentifierProviderConfiguration<TItemIdentifier> IdentifierProvider
        { get; set; }
        #endregion

        #region IDefaultReadVariant<TItem> Members
        /// <summary>
        /// Creates read variant.
        /// </summary>
        public IDefaultReadVariant<TItem> CreateReadVariant(Runtime.OverStoreContext.IOverStoreContext currentContext)
        {
            // Checks run in order: context first, then the read command, then the identifier
            // provider. A configuration missing both parts reports only the missing command.
            if (currentContext == null) throw new ArgumentNullException("currentContext");
            if (ReadCommand == null)
                throw new ConfigurationException("ReadCommand is missing.", this);
            // Unlike the missing command above, a missing identifier provider raises
            // ArgumentNullException, not ConfigurationException.
            if (IdentifierProvider == null)
                throw new ArgumentNullException("IdentifierProvider");

            // Runtime pieces are created here from the current context. Each call builds a new
            // command and a new identifier provider.
            return new DefaultReadVariant<TItem, TItemIdentifier>(
                currentContext.PersistentServiceProvider,
                currentContext.DataStorage,
                ReadCommand.CreateDataStorageCommand(currentContext),
                IdentifierProvider.CreateIdentifierProvider(currentContext),
                UseResultSetForObjectConstruction);
        }
        #endregion

        #region ISupportValidation Members

        /// <summary>
        /// Collects every problem instead of stopping at the first one. Only the read command gets
        /// nested validation; the identifier provider is checked for null only.
        /// </summary>
        public ValidationResult Validate()
        {
            var result = new ValidationResult(this)
                .AddError(ReadCommand == null, "Read Command for default read variant is missing")
                .AddError(IdentifierProvider == null, "Identifier Provider is missing for default read variant.");
            result.ValidateToNestedResult(ReadCommand);            
            return result;
        }

        #endregion
    }
}
