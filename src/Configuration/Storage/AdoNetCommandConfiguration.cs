namespace OverStore.Configuration.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Exceptions.Configuration;
    using Runtime.OverStoreContext;
    using Runtime.Storage;
    using Validation;

    /// <summary>
    /// Configuration of an <see cref="AdoNetCommand"/>: SQL text or stored procedure, its parameters
    /// and where its result comes from.
    /// </summary>
    public sealed class AdoNetCommandConfiguration : AdoNetCommandBaseConfiguration, ISupportValidation
    {
        /// <summary>
        /// Defaults to plain SQL text with no parameters.
        /// </summary>
        public AdoNetCommandConfiguration()
        {
            CommandType = CommandType.Text;
            Parameters = new List<AdoNetParameter>();
        }

        public string Sql { get; set; }

        public CommandType CommandType { get; set; }

        public AdoCommandResultType ResultType { get; set; }

        /// <summary>
        /// Parameters in the order the command declares them.
        /// </summary>
        public IEnumerable<AdoNetParameter> Parameters { get; set; }

        public override AdoNetCommandBase CreateCommand(IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (string.IsNullOrEmpty(this.Sql))
                throw this.ConfigurationException("Sql is missing.");
            if (this.Parameters == null)
                throw this.ConfigurationException("Parameters collection is null.");

            return new AdoNetCommand(this.Sql, this.CommandType, this.Parameters, this.ResultType, context.Logger);
        }

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(string.IsNullOrEmpty(this.Sql), "Sql is missing.")
                .AddError(this.Parameters == null, "Parameters collection is null.");
        }
    }
}
