/*
 * Builds the four table commands (select, insert, update and delete) for one table. Each command
 * comes from a custom configuration when one is set; otherwise SQL is generated by TableSqlBuilder
 * from TableSchema and SqlFormatting. ParameterFromColumn turns columns into input parameters for
 * the generated commands. Delete can instead reuse the update statement when PerformDeleteAsUpdate
 * is on. An insert whose only key is database generated also fetches the new identity, either in
 * one batched command or in a two-command script. Validate repeats the CreateComponent checks but
 * gathers errors instead of throwing, and also requires at least one primary key column.
 */
using System;
using System.Data;
using System.Linq;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.Logger;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectRepository.CommandSet;
using OverStore.Runtime.Storage;
using OverStore.Sql;
using OverStore.Sql.TableSchema;

namespace OverStore.Configuration.ObjectRepository.CommandSet
{
	/// <summary>
	/// Configuration of Table CommandSet
	/// </summary>
	public sealed class TableCommandSetConfiguration : IComponentConfiguration<ICommandSet>, ISupportValidation
	{
		/// <summary>
		/// Only takes effect when CustomDelete is null.
		/// </summary>
		private bool _PerformDeleteAsUpdate;
		private IComponentConfiguration<ICommand> _CustomSelect;
		private IComponentConfiguration<ICommand> _CustomUpdate;
		private IComponentConfiguration<ICommand> _CustomInsert;
		private IComponentConfiguration<ICommand> _CustomDelete;
		/// <summary>
		/// The constructor sets a default here; setting it to null makes CreateComponent throw.
		/// </summary>
		private Table _TableSchema;
		private SqlFormatting _Formatting;
		/// <summary>
		/// Initializes new instance of <see cref="TableCommandSetConfiguration"/>
		/// </summary>
		public TableCommandSetConfiguration()
		{
			// SQL Server formatting is the default dialect; it decides the database types and
			// whether insert and identity select can share one command.
			SqlFormatting = new SqlServerFormatting();
			TableSchema = new Table();
		}
		/// <summary>
		/// If possible, command set can mark object as deleted performing update surprise
		/// </summary>
		public bool PerformDeleteAsUpdate
		{
			get { return _PerformDeleteAsUpdate; }
			set { _PerformDeleteAsUpdate = value; }
		}
		/// <summary>
		/// Custom Select command. If not provided SQL Builder will generate new command.
		/// </summary>
		public IComponentConfiguration<ICommand> CustomSelect
		{
			get { return _CustomSelect; }
			set { _CustomSelect = value; }
		}
		/// <summary>
		/// Custom Update command. If not provided SQL Builder will generate new command.
		/// </summary>
		public IComponentConfiguration<ICommand> CustomUpdate
		{
			get { return _CustomUpdate; }
			set { _CustomUpdate = value; }
		}
		/// <summary>
		/// Custom Insert command. If not provided SQL Builder will generate new command
		/// </summary>
		public IComponentConfiguration<ICommand> CustomInsert
		{
			get { return _CustomInsert; }
			set { _CustomInsert = value; }
		}
		/// <summary>
		/// Custom Delete command. If not provides SQL Builder will generate new command
		/// </summary>
		public IComponentConfiguration<ICommand> CustomDelete
		{
			get { return _CustomDelete; }
			set { _CustomDelete = value; }
		}
		/// <summary>
		/// Information about table used by respositories
		/// </summary>
		public Table TableSchema
		{
			get { return _TableSchema; }
			set { _TableSchema = value; }
		}
		/// <summary>
		/// Gets or sets SqlFormatting
		/// </summary>
		public SqlFormatting SqlFormatting
		{
			get { return _Formatting; }
			set { _Formatting = value; }
		}
		/// <summary>
		/// Creates component according to configuration.
		/// </summary>
		public ICommandSet CreateComponent(IOverStoreContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			// These checks run before any command is created, so a missing schema or formatting
			// yields no partly built set.
			if (TableSchema == null) throw this.ConfigurationException("TableScema is missing.");
			if (SqlFormatting == null) throw this.ConfigurationException("SqlFormattingOptions is missing.");
			// Case-insensitive, so a discriminator named "Kind" matches a column named "KIND".
			var comparer = StringComparer.OrdinalIgnoreCase;
			// A null or empty discriminator name skips the check entirely.
			if (!string.IsNullOrEmpty(TableSchema.TypeDiscriminatorColumnName))
				if (!TableSchema.Columns.Any(c => comparer.Equals(c.Name, TableSchema.TypeDiscriminatorColumnName))) throw this.ConfigurationException("Type descriminator column name set but is not found in table schema columns.");

			var set = new OverStore.Runtime.ObjectRepository.CommandSet.CommandSet
			{
				SelectCommand = (CustomSelect != null) ? CustomSelect.CreateComponent(context) : CreateSelectCommand(context.Logger),
				InsertCommand = (CustomInsert != null) ? CustomInsert.CreateComponent(context) : CreateInsertCommand(context.Logger),
			};
			if (CustomUpdate != null)
				set.UpdateCommand = CustomUpdate.CreateComponent(context);
			else
				set.UpdateCommand = CreateUpdateCommand(context.Logger);
			// Precedence is custom delete, then delete-as-update, then generated delete. Example:
			// with CustomDelete null and PerformDeleteAsUpdate true, DeleteCommand gets its own
			// instance of the same generated UPDATE used for UpdateCommand.
			if (CustomDelete != null)
				set.DeleteCommand = CustomDelete.CreateComponent(context);
			else if (PerformDeleteAsUpdate)
				set.DeleteCommand = CreateUpdateCommand(context.Logger);
			else
				set.DeleteCommand = CreateDeleteCommand(context.Logger);

			return set;
		}
		/// <summary>
		/// Configuration validation
		/// </summary>
		public ValidationResult Validate()
		{
			// Evaluated only when TableSchema is non-null, so Validate reports a missing schema
			// instead of throwing.
			var typeDiscriminatorColumnMissing = TableSchema != null && !string.IsNullOrEmpty(TableSchema.TypeDiscriminatorColumnName) && !TableSchema.Columns.Any(c => StringComparer.OrdinalIgnoreCase.Equals(c.Name, TableSchema.TypeDiscriminatorColumnName ?? String.Empty));
			// Reports every problem in one result, unlike CreateComponent, which stops at the
			// first failure.
			return new ValidationResult(this)
				.AddError(TableSchema == null, "Table Schema is missing")
				.AddError(SqlFormatting == null, "SqlFormattingOptions is missing")
				.AddError((TableSchema != null && !TableSchema.Columns.Any(c => c.ColumnType == ColumnType.PrimaryKey)), "No Primary keys defined in TableSchema")
				.AddError(typeDiscriminatorColumnMissing, "Type Discriminator Column {0} is not found in table {1}",
					TableSchema != null ? TableSchema.TypeDiscriminatorColumnName : null,
					TableSchema != null ? TableSchema.Name : null)
				.ValidateToNestedResult(CustomDelete)
				.ValidateToNestedResult(CustomInsert)
				.ValidateToNestedResult(CustomSelect)
				.ValidateToNestedResult(CustomUpdate);
		}
		/// <summary>
		/// The database type comes from the column's OverrideDatabaseType when set, otherwise from
		/// SqlFormatting's mapping of the CLR type, so SqlFormatting must be non-null;
		/// CreateComponent guarantees that before any builder runs.
		/// </summary>
		private AdoNetParameter ParameterFromColumn(ColumnBase column, string name)
		{
			if (column == null) throw new ArgumentNullException("column");
			if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
			return new AdoNetParameter()
			{
				AllowNull = column.AllowNull,
				DataType = column.OverrideDatabaseType ?? SqlFormatting.ToDatabaseType(column.ClrType),
				Direction = ParameterDirection.Input,
				Name = name,
				ErrorMessage = column.ErrorMessage
			};
		}
		/// <summary>
		/// Takes only key-column parameters, each named by OriginalIdentifierName, and reads its
		/// result as a data reader result set.
		/// </summary>
		private AdoNetCommandBase CreateSelectCommand(ILogger logger)
		{
			string stmt = TableSqlBuilder.CreateSelectSingleStatement(TableSchema, SqlFormatting);
			return new AdoNetCommand(
				stmt, commandType: CommandType.Text,
			    parameters: TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName)),
			    resultGettingType:AdoCommandResultType.DataReaderResultSet,  
			    logger:logger
			);
		}
		/// <summary>
		/// Takes every column named by ResultSetName, then the key columns again named by
		/// OriginalIdentifierName, so each key column appears twice, once under each name.
		/// </summary>
		private AdoNetCommandBase CreateUpdateCommand(ILogger logger)
		{
			string updateStatement = TableSqlBuilder.CreateUpdateStatement(TableSchema, SqlFormatting);
			return new AdoNetCommand(
				updateStatement, commandType:CommandType.Text, 
				parameters: TableSchema.Columns.Select(c => ParameterFromColumn(c, c.ResultSetName)).Concat(TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))),
			    resultGettingType: AdoCommandResultType.OutputParameters, 
			    logger: logger
			);
		}
		private AdoNetCommandBase CreateInsertCommand(ILogger logger)
		{
			// Fetches the identity only when there is exactly one key column and it is database
			// generated. Example: keys {Id, generated} take this route; keys {OrderId, LineNo}, or
			// one application-assigned key, take the plain insert.
			if (TableSqlBuilder.KeyColumns(TableSchema).Count() == 1 && TableSqlBuilder.KeyColumns(TableSchema).First().IsDatabaseGenerated)
			{
				// When the dialect accepts several statements in one command, the insert and the
				// identity select run as one batch, saving a round trip; the selected identity is
				// read from its result set.
				if (SqlFormatting.SupportsCompositeCommands)
				{
					// Insert and identity select are joined with a semicolon and a newline into
					// one text command, saving a second round trip.
					string insertStatement = TableSqlBuilder.CreateInsertStatement(TableSchema, SqlFormatting) + ";" + Environment.NewLine + TableSqlBuilder.CreateSelectLastIdentity(TableSchema, SqlFormatting);
					return new AdoNetCommand(
						insertStatement, commandType: CommandType.Text,
					    parameters: TableSchema.Columns.Select(c => ParameterFromColumn(c, c.ResultSetName)).Concat(TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))).ToList(),
					    resultGettingType: AdoCommandResultType.MergePreferResultSet, 
					    logger: logger
					);
				}
				else
				{
					// Without batch support, the insert runs alone and returns output parameters,
					// and a second command fetches the identity.
					var insertStatement = TableSqlBuilder.CreateInsertStatement(TableSchema, SqlFormatting);
					var lastIdentityInsert = new AdoNetCommand(
						insertStatement, commandType: CommandType.Text,
					    parameters: TableSchema.Columns.Select(c => ParameterFromColumn(c, c.ResultSetName))
							.Concat(TableSqlBuilder.KeyColumns(TableSchema)
							.Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))).ToList(),
					    resultGettingType: AdoCommandResultType.OutputParameters, 
					    logger: logger
					);
					// Takes no parameters and reads the identity from a data reader result set.
					var lastIdentity = new AdoNetCommand(
						TableSqlBuilder.CreateSelectLastIdentity(TableSchema, SqlFormatting),
					    commandType: CommandType.Text, 
					    parameters: Enumerable.Empty<AdoNetParameter>(),
					    resultGettingType: AdoCommandResultType.DataReaderResultSet, 
					    logger: logger
					);
					// The script runs the insert and then the identity select, merging their
					// results with preference for the second command's.
					return new AdoNetScript(lastIdentityInsert, lastIdentity, ResultComposition.MergePreferSecond);
				}
			}
			else
			{
				// Plain insert with the same parameter list as the update command.
				string insertStatement = TableSqlBuilder.CreateInsertStatement(TableSchema, SqlFormatting);
				return new AdoNetCommand(
					insertStatement, commandType: CommandType.Text,
				    parameters:TableSchema.Columns.Select(c => ParameterFromColumn(c, c.ResultSetName))
						.Concat(TableSqlBuilder.KeyColumns(TableSchema)
						.Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))).ToList(),
				    resultGettingType: AdoCommandResultType.OutputParameters, 
				    logger: logger
				);
			}
		}
		/// <summary>
		/// Takes the key parameters first, then one parameter per RowVersion column; a table
		/// without row-version columns gets key parameters only.
		/// </summary>
		private AdoNetCommandBase CreateDeleteCommand(ILogger logger)
		{
			string stmt = TableSqlBuilder.CreateDeleteStatement(TableSchema, SqlFormatting);
			return new AdoNetCommand(
				stmt, commandType: CommandType.Text,
			    parameters: TableSqlBuilder.KeyColumns(TableSchema).Select(c => ParameterFromColumn(c, c.OriginalIdentifierName))
					.Concat(TableSchema.Columns.Where(c => c.ColumnType == ColumnType.RowVersion).Select(c => ParameterFromColumn(c, c.ResultSetName))),
			    resultGettingType:AdoCommandResultType.OutputParameters, 
			    logger: logger
			);
		}
	}
}
