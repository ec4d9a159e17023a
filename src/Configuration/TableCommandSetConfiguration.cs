/*
 * Produces a CommandSet of select, insert, update and delete commands for one table, taking each
 * from a custom ICommandConfiguration when one is set or else generating SQL text through
 * TableSqlBuilder from TableSchema and SqlFormattingOptions. CreateCommandSet checks the schema
 * and options first, then chooses per command between the custom and generated versions. The
 * generated commands all build their parameters through ParameterFromColumn. Validate reports the
 * same problems, plus a missing primary key and the nested results of the four custom commands, as
 * a result object instead of throwing.
 */
using System;
using System.Linq;
using OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet;
using OverStore.Configuration.Storage;
using OverStore.Configuration.TableSchema;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.Logger;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.Persister.ObjectPersister.CommandSet;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    /// <summary>
    /// Configures Sql commands by table definition.
    /// </summary>
    /// <remarks>Supported only for storages with AdoDataStorage</remarks>
    public sealed class TableCommandSetConfiguration : ICommandSetConfiguration, ISupportValidation
    {
        #region ICommandSetConfiguration Members


        public ICommandSet CreateCommandSet(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // Both properties are set in the constructor but can be set to null later, so they are
            // checked again before any command is built.
            if (TableSchema == null)
                throw new ConfigurationException("TableScema is missing.", this, false);
            if (SqlFormattingOptions == null)
                throw new ConfigurationException("SqlFormattingOptions is missing.", this, false);

            // Column names are matched case-insensitively, so a discriminator named "type" finds a
            // column named "TYPE"; a null or empty discriminator name skips the check entirely.
            var nameComparer = StringComparer.OrdinalIgnoreCase;
            if (!string.IsNullOrEmpty(TableSchema.TypeDiscriminatorColumnName) &&
                !TableSchema.Columns.Any(c => nameComparer.Equals(c.Name, TableSchema.TypeDiscriminatorColumnName)))
                throw new ConfigurationException("Type descriminator column name set but is not found in table schema columns.", this, false);

            // A custom command receives the whole context, while a generated one receives only the
            // context's DataStorage and Logger.
            var commandset = new CommandSet()
            {
                SelectCommand = CustomSelect != null ? CustomSelect.CreateDataStorageCommand(context) : CreateSelectCommand(context.DataStorage, context.Logger),
                InsertCommand = CustomInsert != null ? CustomInsert.CreateDataStorageCommand(context) : CreateInsertCommand(context.DataStorage, context.Logger)
            };

            // When PerformDeleteAsUpdate is set and there is no CustomDelete, the delete slot gets
            // a second, separately generated update command, carrying the full update parameter
            // list rather than the key-only delete parameters.
            if (CustomUpdate != null)
                commandset.UpdateCommand = CustomUpdate.CreateDataStorageCommand(context);
            else
                commandset.UpdateCommand = CreateUpdateCommand(context.DataStorage, context.Logger);

            //CustomDelete have priority, Delete as update maybe
            if (CustomDelete != null)
                commandset.DeleteCommand = CustomDelete.CreateDataStorageCommand(context);
            else if (PerformDeleteAsUpdate)
                commandset.DeleteCommand = CreateUpdateCommand(context.DataStorage, context.Logger);
            else
                commandset.DeleteCommand = CreateDeleteCommand(context.DataStorage, context.Logger);

            return commandset;
        }

        #endregion

        /// <summary>
        /// The defaults let a new instance pass the null checks in CreateCommandSet before any
        /// property is assigned.
        /// </summary>
        public TableCommandSetConfiguration()
        {
            SqlFormattingOptions = SqlFormattingOptions.SqlServer;
            TableSchema = new Table();
        }

        private bool _PerformDeleteAsUpdate;
        /// <summary>
        /// Has no effect when CustomDelete is set.
        /// </summary>
        public bool PerformDeleteAsUpdate
        {
            get { return _PerformDeleteAsUpdate; }
            set { _PerformDeleteAsUpdate = value; }
        }

        private ICommandConfiguration _CustomSelect;
        /// <summary>
        /// When non-null, replaces the generated select; CustomUpdate, CustomInsert and
        /// CustomDelete work the same way for their commands.
        /// </summary>
        public ICommandConfiguration CustomSelect
        {
            get { return _CustomSelect; }
            set { _CustomSelect = value; }
        }

        private ICommandConfiguration _CustomUpdate;
        public ICommandConfiguration CustomUpdate
        {
            get { return _CustomUpdate; }
            set { _CustomUpdate = value; }
        }

        private ICommandConfiguration _CustomInsert;
        public ICommandConfiguration CustomInsert
        {
            get { return _CustomInsert; }
            set { _CustomInsert = value; }
        }

        private ICommandConfiguration _CustomDelete;
        public ICommandConfiguration CustomDelete
        {
            get { return _CustomDelete; }
            set { _CustomDelete = value; }
        }

        private Table _TableSchema;
        /// <summary>
        /// Must list the columns that all generated statements and parameters are built from.
        /// </summary>
        public Table TableSchema
        {
            get { return _TableSchema; }
            set { _TableSchema = value; }
        }

        private SqlFormattingOptions _SqlFormattingOptions;
        /// <summary>
        /// Supplies both the SQL dialect for TableSqlBuilder and the ClrType-to-DbType mapping used
        /// in ParameterFromColumn, so changing it changes generated text and parameter types.
        /// </summary>
        public SqlFormattingOptions SqlFormattingOptions
        {
            get { return _SqlFormattingOptions; }
            set { _SqlFormattingOptions = value; }
        }

        /// <summary>
        /// Creates parameter by column.
        /// </summary>
        /// <param name="column">The column base.</param>
        /// <param name="name">The parameter name.</param>
        /// <returns>The created parameter.</returns>
        private AdoParameter ParameterFromColumn(ColumnBase column, string name)
        {
            // An empty name is rejected the same way as a null one.
            if (column == null)
                throw new ArgumentNullException("column");
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            // OverrideDbType wins when set; otherwise the type comes from the column's ClrType.
            // Every generated parameter is an input parameter.
            return new AdoParameter()
            {
                AllowNull = column.AllowNull,
                DbType = column.OverrideDbType ?? SqlFormattingOptions.ToDbType(column.ClrType),
                Direction = System.Data.ParameterDirection.Input,
                Name = name
            };
        }

        /// <summary>
        /// Creates the select comand.
        /// </summary>
        /// <param name="dataSource">The datasource.</param>
        /// <returns>The generated command.</returns>
        private AdoCommand CreateSelectCommand(IDataStorage dataSource, ILogger logger)
        {
            // Binds only the key columns, named by OriginalIdentifierName, in the order KeyColumns
            // returns them.
            string commandText = TableSqlBuilder.CreateSelectSingleStatement(TableSchema, SqlFormattingOptions);

            return new AdoCommand(commandText, System.Data.CommandType.Text,
                TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName)));
        }

        /// <summary>
        /// Creates the update command.
        /// </summary>
        /// <param name="dataSource">The datasource.</param>
        /// <returns>The generated command.</returns>
        private AdoCommand CreateUpdateCommand(IDataStorage dataSource, ILogger logger)
        {
            string commandText = TableSqlBuilder.CreateUpdateStatement(TableSchema, SqlFormattingOptions);

            // Every column is bound under its ResultsetName, followed by the key columns again
            // under OriginalIdentifierName. For example, if KeyColumns yields Id and the table
            // also has Name, there are three parameters: Id and Name by ResultsetName, then Id by
            // OriginalIdentifierName.
            return new AdoCommand(commandText, System.Data.CommandType.Text,
                TableSchema.Columns.Select(c => ParameterFromColumn(c, c.ResultsetName))
                    .Concat(TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))));
        }

        /// <summary>
        /// Creates the insert command.
        /// </summary>
        /// <param name="dataSource">The datasource.</param>
        /// <returns>The generated command.</returns>
        private AdoCommand CreateInsertCommand(IDataStorage dataSource, ILogger logger)
        {
            string commandText = TableSqlBuilder.CreateInsertStatement(TableSchema, SqlFormattingOptions);

            // Same parameter list as the update command, but materialized here with ToList,
            // whereas the other generators pass the deferred LINQ query.
            return new AdoCommand(commandText, System.Data.CommandType.Text,
                TableSchema.Columns.Select(c => ParameterFromColumn(c, c.ResultsetName))
                    .Concat(TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))).ToList());
        }


        /// <summary>
        /// Creates the delete command.
        /// </summary>
        /// <param name="dataSource">The datasource.</param>
        /// <returns>The generated command.</returns>
        private AdoCommand CreateDeleteCommand(IDataStorage dataSource, ILogger logger)
        {
            string commandText = TableSqlBuilder.CreateDeleteStatement(TableSchema, SqlFormattingOptions);

            // Key columns come first by OriginalIdentifierName, then any RowVersion columns by
            // ResultsetName, so the delete can also receive the row's version value.
            return new AdoCommand(commandText, System.Data.CommandType.Text,
                TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))
                    .Concat(TableSchema.Columns.Where(c => c.ColumnType == ColumnType.RowVersion).Select(c => ParameterFromColumn(c, c.ResultsetName))));
        }

        #region ISupportValidation Members

        /// <summary>
        /// Validates the configuration.
        /// </summary>
        /// <returns>The validation results.</returns>
        public ValidationResult Validate()
        {
            // Every check is collected rather than stopping at the first failure, and each schema
            // check is guarded by TableSchema != null, so a missing schema yields errors instead
            // of a NullReferenceException. Unlike CreateCommandSet, this also requires at least
            // one PrimaryKey column.
            return new ValidationResult(this)
                .AddError(TableSchema == null, "Table Schema is missing")
                .AddError(SqlFormattingOptions == null, "SqlFormattingOptions is missing")
                .AddError(TableSchema != null && !TableSchema.Columns.Any(c => c.ColumnType == ColumnType.PrimaryKey),
                    "No Primary keys defined in TableSchema")
                .AddError(TableSchema != null && !String.IsNullOrEmpty(TableSchema.TypeDiscriminatorColumnName) &&
                    !TableSchema.Columns.Any(c => StringComparer.OrdinalIgnoreCase.Equals(c.Name, TableSchema.TypeDiscriminatorColumnName ?? string.Empty)),
                    "Type Discriminator Column {0} is not found in table {1}",
                    TableSchema != null ? TableSchema.TypeDiscriminatorColumnName : null,
                    TableSchema != null ? TableSchema.Name : null)
                .ValidateToNestedResult(CustomDelete)
                .ValidateToNestedResult(CustomInsert)
                .ValidateToNestedResult(CustomSelect)
                .ValidateToNestedResult(CustomUpdate);
        }

        #endregion
    }
}
