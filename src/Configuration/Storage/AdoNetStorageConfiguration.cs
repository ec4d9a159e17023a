namespace OverStore.Configuration.Storage
{
    using System;
    using System.Data;
    using Exceptions.Configuration;
    using Runtime.OverStoreContext;
    using Runtime.Storage;
    using Sql;
    using Validation;

    /// <summary>
    /// Configuration of an <see cref="AdoNetStorage{TConnection}"/> that uses the context's logger and
    /// scope manager.
    /// </summary>
    /// <typeparam name="TConnection">IDbConnection specialization used to create storage.</typeparam>
    public sealed class AdoNetStorageConfiguration<TConnection> : IComponentConfiguration<IDataStorage>, ISupportValidation
        where TConnection : IDbConnection
    {
        public string ConnectionString { get; set; }

        /// <summary>
        /// What to do with readers that are still open when a scope ends.
        /// </summary>
        public ProcessOpenedReadersMode CommitWithOpenedReadersMode { get; set; }

        /// <summary>
        /// SQL formatting of the database; may be left null.
        /// </summary>
        public SqlFormatting SqlFormatting { get; set; }

        public IDataStorage CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (String.IsNullOrEmpty(ConnectionString))
                throw this.ConfigurationException("Connection string is missing.");

            return new AdoNetStorage<TConnection>(ConnectionString, CommitWithOpenedReadersMode, context.Logger, SqlFormatting, context.ScopeManager);
        }

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(String.IsNullOrEmpty(ConnectionString), "ConnectionString is null or empty");
        }
    }
}
