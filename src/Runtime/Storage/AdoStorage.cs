/*
 * Runs ADO.NET commands for the storage layer, creating connections of TConnection by reflection
 * and binding them to the current operation scope. Inside a scope, the first command opens a
 * connection and a transaction that a per-scope dictionary keeps, later commands reuse them, and
 * OnScopeExited commits or rolls back and disposes both when the scope ends. Outside a scope each
 * command gets its own connection, which is closed after a single-row read or write, or when the
 * ReadAll reader closes. Read, Write and ReadAll all build commands through PrepareDbCommand,
 * which binds configured parameters from a record, and their failures surface as CommandException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OverStore.Runtime.Logger;
using OverStore.Scoping.Manager;

namespace OverStore.Runtime.Storage {
    public sealed class AdoStorage<TConnection> : IDataStorage where TConnection : IDbConnection {
        private const string LogCategory = "ADOSTORAGE";
        private readonly string _ConnectionString;
        /// <summary>
        /// Maps each open operation scope to its transaction; the transaction's Connection is the
        /// scope's connection, so one entry keeps both.
        /// </summary>
        private readonly Dictionary<object, IDbTransaction> ScopeConnectionPool = new Dictionary<object, IDbTransaction>();
        private readonly ILogger _Logger;

        public AdoStorage(string connectionString, ILogger logger) {
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");
            _ConnectionString = connectionString;
            if (logger == null)
                throw new ArgumentNullException("logger");
            _Logger = logger;
        }

        /// <summary>
        /// Builds a command for the current operation scope. Without a scope the connection opens
        /// with no transaction, and the caller closes it when the command is done.
        /// </summary>
        private IDbCommand CreateCommand() {
            IDbConnection connection;
            IDbTransaction transaction = null;

            object scope = OperationScopeManager.Current;

            if (scope == null) {
                // Activator needs TConnection to have a public parameterless constructor.
                connection = (IDbConnection) Activator.CreateInstance(typeof (TConnection));
                connection.ConnectionString = _ConnectionString;
                connection.Open();
                _Logger.Log(this, LogCategory, "Implicit transaction started.");
            } else {
                // is connection for scope already opened
                if (ScopeConnectionPool.TryGetValue(scope, out transaction))
                    connection = transaction.Connection;
                else {
                    connection = (IDbConnection) Activator.CreateInstance(typeof (TConnection));
                    connection.ConnectionString = _ConnectionString;
                    connection.Open();
                    // Only the first command in a scope opens the connection and begins the
                    // transaction; later commands in the same scope get the pooled transaction's
                    // connection.
                    transaction = connection.BeginTransaction();
                    ScopeConnectionPool[scope] = transaction;
                    // A handler is added each time a new scope opens a transaction; OnScopeExited
                    // removes it when that scope's transaction ends.
                    OperationScopeManager.ScopeExited += OnScopeExited;
                    _Logger.Log(this, LogCategory, () => string.Format("Transaction started on scope {0}", scope));
                }
            }

            // With no scope the transaction stays null and the command runs without one; Read,
            // Write and ReadAll check that null to decide who closes the connection.
            IDbCommand command = connection.CreateCommand();
            if (transaction != null)
                command.Transaction = transaction;
            return command;
        }

        private void OnScopeExited(object sender, OperationScopeActionEventArgs e) {
            IDbTransaction transaction = null;
            // Scopes that never ran a command have no entry and are ignored.
            if (!ScopeConnectionPool.TryGetValue(e.CurrentScope, out transaction))
                return;
            // The entry is removed before commit, so a failing commit does not leave the scope in
            // the pool.
            ScopeConnectionPool.Remove(e.CurrentScope);
            // Removes one handler instance, pairing with the one added when this scope's
            // transaction began, so handlers for other open scopes stay attached.
            OperationScopeManager.ScopeExited -= OnScopeExited;
            // Taken before commit or rollback, after which the transaction no longer holds it.
            IDbConnection connection = transaction.Connection;

            try {
                // Only a Completing action commits; any other action rolls back.
                if (e.Action == OperationScopeAction.Completing) {
                    transaction.Commit();
                    _Logger.Log(this, LogCategory, () => string.Format("Transaction commited on scope {0}", e.CurrentScope));
                } else {
                    transaction.Rollback();
                    _Logger.Log(this, LogCategory, () => string.Format("Transaction rolled back on scope {0}", e.CurrentScope));
                }
            } catch (Exception ex) {
                // Commit or rollback errors come out as CommandException, with the original as
                // inner exception.
                throw new CommandException("Error occured due ending transaction.", ex);
            } finally {
                // The transaction and its connection end even when commit or rollback throws.
                transaction.Dispose();
                connection.Dispose();
            }
        }

        private string ToParametersString(IDbCommand command) {
            // For two parameters this gives for example "@Id = 5, @Name = ", since a DBNull value
            // prints as empty.
            return string.Join(", ", command.Parameters.Cast<IDataParameter>().Select(p => string.Format("{0} = {1}", p.ParameterName, p.Value)).ToArray());
        }

        private void LogDbCommand(string action, IDbCommand command) {
            _Logger.Log(this, LogCategory, action);
            // Each command produces two log entries: the action name, then the command text with
            // its parameters.
            _Logger.Log(this, LogCategory, () => string.Format("COMMAND: {0}\r\nPARAMETERS: {1}", command.CommandText, ToParametersString(command)));
        }

        public IRecord Read(AdoCommand command, IRecord parameters, out int rowsAffected) {
            try {
                // Outside a scope the second using disposes the connection after the read; inside
                // a scope it gets null, which using skips, leaving the connection to the scope.
                using (IDbCommand dbCommand = PrepareDbCommand(command, parameters))
                using (dbCommand.Transaction == null ? dbCommand.Connection : null) {
                    LogDbCommand("READ SINGLE", dbCommand);
                    IRecord result = null;
                    // SingleRow asks for at most one row, and only the first row is turned into a
                    // record.
                    using (var reader = dbCommand.ExecuteReader(CommandBehavior.SingleRow)) {
                        if (reader.Read()) {
                            // Column names map case-insensitively, so a row with Id = 5 and Name =
                            // DBNull gives a record where "id" is 5 and "NAME" is null; two
                            // columns whose names differ only in case make ToDictionary throw,
                            // which ends as CommandException.
                            result = new DictionaryRecord(
                                Enumerable.Range(0, reader.FieldCount).ToDictionary(i => reader.GetName(i),
                                                                                    i => {
                                                                                        object value = reader.GetValue(i);
                                                                                        if (value == DBNull.Value)
                                                                                            return null;
                                                                                        return value;
                                                                                    },
                                                                                    StringComparer.OrdinalIgnoreCase));
                        }
                    }
                    // No row means a null record and rowsAffected 0; a found row gives 1.
                    if (result == null) {
                        rowsAffected = 0;
                        return null;
                    }

                    rowsAffected = 1;
                    return result;
                }
            } catch (CommandException) {
                // A CommandException from parameter checks passes through as is; anything else is
                // wrapped once.
                throw;
            } catch (Exception ex) {
                throw new CommandException("Error occured during ExecuteRead. See inner exception for details.", ex);
            }
        }
        public IRecord Write(AdoCommand command, IRecord parameters, out int rowsAffected) {
            try {
                using (IDbCommand dbCommand = PrepareDbCommand(command, parameters))
                using (dbCommand.Transaction == null ? dbCommand.Connection : null) {
                    LogDbCommand("WRITE", dbCommand);
                    // The returned record holds every parameter's value after execution, so output
                    // parameter values come back to the caller; DBNull again becomes null.
                    rowsAffected = dbCommand.ExecuteNonQuery();
                    return new DictionaryRecord(
                        dbCommand.Parameters.Cast<IDataParameter>().ToDictionary(p => p.ParameterName, p => (p.Value == DBNull.Value) ? null : p.Value, StringComparer.OrdinalIgnoreCase));
                }
            } catch (CommandException) {
                throw;
            } catch (Exception ex) {
                throw new CommandException("Error occured during ExecuteCommand method. See inner exception for details.", ex);
            }
        }
        public IEnumerable<IRecord> ReadAll(AdoCommand command, IRecord parameters) {
            // The delegate is handed to ReaderEnumerable, and the command is only prepared and run
            // when that delegate is invoked, not when ReadAll is called.
            return new ReaderEnumerable(() => {
                try {
                    IDbCommand dbCommand = PrepareDbCommand(command, parameters);
                    LogDbCommand("READER", dbCommand);
                    // Outside a scope the connection closes with the reader.
                    return dbCommand.ExecuteReader(dbCommand.Transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default);
                } catch (CommandException) {
                    throw;
                } catch (Exception ex) {
                    // Exceptions inside the delegate surface wherever ReaderEnumerable invokes it,
                    // not from ReadAll itself.
                    throw new CommandException("Error occured during ExecuteReader. See inner exception for details.", ex);
                }
            });
        }

        private IDbCommand PrepareDbCommand(AdoCommand command, IRecord parameters) {
            IDbCommand dbCommand = CreateCommand();
            dbCommand.CommandType = command.CommandType;
            dbCommand.CommandText = command.Sql;
            // Only the configured parameters are bound; extra values in the record are ignored.
            using (IEnumerator<AdoParameter> adoParams = command.Parameters.GetEnumerator()) {
                while (adoParams.MoveNext()) {
                    AdoParameter param = adoParams.Current;
                    object value;
                    // Every configured parameter must be present in the record, even a nullable
                    // one, and a missing name throws before the command runs.
                    if (!parameters.TryGetValue(param.Name, out value))
                        throw new CommandException(string.Format("Parameter with name {0} is missing.", param.Name));
                    if (value == null && !param.AllowNull)
                        throw new CommandException(string.Format("Parameter {0} does not allow null but null value passed.", param.Name));

                    IDbDataParameter dbParam = dbCommand.CreateParameter();
                    dbParam.ParameterName = param.Name;
                    dbParam.DbType = param.DbType;
                    dbParam.Direction = param.Direction;
                    // Null is sent as DBNull.Value, the ADO.NET value for SQL NULL.
                    dbParam.Value = value ?? DBNull.Value;
                    dbCommand.Parameters.Add(dbParam);
                }
            }

            return dbCommand;
        }


        #region (Explicit) IDataStorage Members
        IRecord IDataStorage.Read(ICommand command, IRecord parameters, out int rowsAffected) {
            // The interface methods accept any ICommand but support only AdoCommand; any other
            // type throws CommandException before a connection is made.
            AdoCommand adoCmd = command as AdoCommand;
            if (adoCmd == null)
                throw new CommandException("Parameter command has unsupported type.");
            return Read(adoCmd, parameters, out rowsAffected);
        }
        IRecord IDataStorage.Write(ICommand command, IRecord parameters, out int rowsAffected) {
            AdoCommand adoCmd = command as AdoCommand;
            if (adoCmd == null)
                throw new CommandException("Parameter command has unsupported type.");
            return Write(adoCmd, parameters, out rowsAffected);
        }
        IEnumerable<IRecord> IDataStorage.ReadAll(ICommand command, IRecord parameters) {
            AdoCommand adoCmd = command as AdoCommand;
            if (adoCmd == null)
                throw new CommandException("Parameter command has unsupported type.");
            return ReadAll(adoCmd, parameters);
        }
        #endregion
    }
}
