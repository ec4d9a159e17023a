using System;
using System.Data;
using OverStore.Configuration.Logger;
using OverStore.Configuration.Storage;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.Logger;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes ado storage configuration.
    /// </summary>
    /// <typeparam name="TConnection">IDbConnection specialization used to create storage.</typeparam>
    public sealed class AdoStorageConfiguration<TConnection> : IDataStorageConfiguration, ISupportValidation
        where TConnection : IDbConnection
    {
        #region IStorageConfiguration Members

        /// <summary>
        /// Gets or sets connection string.
        /// </summary>
        public string ConnectionString
        { get; set; }

        /// <summary>
        /// Creates ado storage using connection specified in TConnection type with
        /// specified logger.
        /// </summary>
        public IDataStorage CreateDataStorage(ILogger logger)
        {
            // The logger is required even before the connection string is checked.
            if (logger == null)
                throw new ArgumentNullException("logger");
            // Null and empty connection strings are both rejected here and both reported by
            // Validate.
            if (String.IsNullOrEmpty(ConnectionString))
                throw new ConfigurationException("Connection string is missing.", this);
            return new AdoStorage<TConnection>(ConnectionString, logger);
        }

        #endregion


        #region ISupportValidation Members

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(String.IsNullOrEmpty(ConnectionString), "ConnectionString is null or empty");
        }

        #endregion
    }
}
