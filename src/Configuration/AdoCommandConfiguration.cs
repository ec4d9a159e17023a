using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using OverStore.Configuration.Storage;
using OverStore.Exceptions;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes configuration of Ado command.
    /// </summary>
    public sealed class AdoCommandConfiguration : ICommandConfiguration
    {
        #region Constructors
        /// <summary>
        /// Creates new instance of Ado command configuration.
        /// </summary>
        public AdoCommandConfiguration()
        {
            // Defaults to plain SQL text with an empty parameter list.
            CommandType = CommandType.Text;
            Parameters = new Collection<AdoParameter>();
        }
        #endregion

        #region Command parameters
        /// <summary>
        /// Gets or sets sql string.
        /// </summary>
        public string Sql
        { get; set; }
        /// <summary>
        /// Gets or sets command type.
        /// </summary>
        public CommandType CommandType
        { get; set; }
        /// <summary>
        /// Gets or sets parameters collection.
        /// </summary>
        public IEnumerable<AdoParameter> Parameters
        { get; set; }
        #endregion

        #region ICommandConfiguration Members
        /// <summary>
        /// Creates Ado command based on configuration.
        /// </summary>
        public ICommand CreateDataStorageCommand(Runtime.OverStoreContext.IOverStoreContext currentContext)
        {
            if (currentContext == null) throw new ArgumentNullException("currentContext");
            // The SQL is required. Parameters may be empty but not null, since setting the
            // property can replace the default empty collection with null.
            if (String.IsNullOrEmpty(Sql))
                throw new ConfigurationException("Sql is missing.", this);
            if (Parameters == null)
                throw new ConfigurationException("Parameters collection is null", this);

            return new AdoCommand(Sql, CommandType, Parameters);
        }
        #endregion
    }
}
