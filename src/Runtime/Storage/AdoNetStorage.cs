/*
 * Runs ADO.NET commands inside one database transaction per operation scope, opening a connection
 * of type TConnection and starting its transaction the first time a command runs in a scope.
 * Commands run through ReadAll or Execute, which hand CreateCommand to the AdoNetCommandBase as
 * its factory; CreateCommand looks up or opens the scope's transaction, reuses or creates an
 * IDbCommand for that connection, and tracks the resulting DataCommandContainer. When the scope
 * manager raises ScopeExited, the scope's transaction is committed or rolled back and its
 * connection disposed. Work done outside any scope shares a root key whose transaction and
 * connection are disposed once its last tracked command is disposed. Dispose rolls back and
 * releases whatever is still held.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using OverStore.Runtime.PersistenceServiceProvider;

using OverStore.Scoping;
using OverStore.Scoping.Manager;
using OverStore.Sql;

namespace OverStore.Runtime.Storage
{
  /// <summary>
  /// Ado.Net data storage.
  /// </summary>
  /// <typeparam name="TConnection">Type of using database connection.</typeparam>
  public sealed class AdoNetStorage<TConnection> : IDataStorage
    where TConnection : IDbConnection
  {
    private const string LogCategory = "ADONETSTORAGE";

    /// <summary>
    /// Key used in ScopeConnectionPool and on containers when no operation scope is current;
    /// compared with Equals, so all out-of-scope work shares one entry.
    /// </summary>
    private readonly string RootScope = "< root scope >";

    private readonly string _ConnectionString;
    private readonly Logger.ILogger _Logger;
    private readonly OperationScopeManager _OperationScopeManager;
    /// <summary>
    /// The constructor always overwrites this default with its argument.
    /// </summary>
    private readonly ProcessOpenedReadersMode _CommitWithOpenedReaders = ProcessOpenedReadersMode.ForciblyCloseReaders;
    private readonly SqlFormatting _SqlFormatting;
    private bool _Disposed = false;
    /// <summary>
    /// Maps a scope key to its open transaction; the connection is reached through the
    /// transaction's Connection, so there is one connection per scope key.
    /// </summary>
    private readonly Dictionary<object, IDbTransaction> ScopeConnectionPool = new Dictionary<object, IDbTransaction>();

    /// <summary>
    /// Containers handed out and not yet disposed or removed by the end of their scope; Dispose and
    /// OnScopeExited scan this list.
    /// </summary>
    readonly List<DataCommandContainer> _Commands = new List<DataCommandContainer>();

    /// <summary>
    /// Per connection, one IDbCommand per AdoNetCommandBase, so repeating the same command within a
    /// scope reuses the IDbCommand already bound to that scope's transaction.
    /// </summary>
    readonly Dictionary<IDbConnection, Dictionary<AdoNetCommandBase, IDbCommand>> _DbCommandReuseCache
      = new Dictionary<IDbConnection, Dictionary<AdoNetCommandBase, IDbCommand>>();

    /// <summary>
    /// Creates a new instance of this class.
    /// </summary>
    /// <param name="connectionString">Connection string to a database.</param>
    /// <param name="commitWithOpenReadersMode">Mode defines what to on scope commits but have opened DataReader.</param>
    /// <param name="logger">Logger.</param>
    /// <param name="sqlFormatting">SQL formatting.</param>
    /// <param name="scopeManager">Scope manager.</param>
    public AdoNetStorage(string connectionString,
      ProcessOpenedReadersMode commitWithOpenReadersMode,
      Logger.ILogger logger, SqlFormatting sqlFormatting, OperationScopeManager scopeManager)
    {
      if (connectionString == null)
        throw new ArgumentNullException("connectionString");

      if (ReferenceEquals(scopeManager, null))
        throw new ArgumentNullException("scopeManager");

      // The logger and sqlFormatting are not checked; a null logger just turns Log into a no-op.
      _OperationScopeManager = scopeManager;

      _ConnectionString = connectionString;
      _Logger = logger;
      _CommitWithOpenedReaders = commitWithOpenReadersMode;

      // Subscribing here is what drives commit and rollback; Dispose removes the handler.
      _OperationScopeManager.ScopeExited += OnScopeExited;

      _SqlFormatting = sqlFormatting;
    }

    public SqlFormatting SqlFormatting
    {
      get { return _SqlFormatting; }
    }

    /// <summary>
    /// Reads data.
    /// </summary>
    /// <param name="command">Command to execute.</param>
    /// <param name="parameters">Parameters for query.</param>
    /// <returns>Returns enumerable collection dynamic records.</returns>
    public IEnumerable<TypedRecord> ReadAll(AdoNetCommandBase command, IRecord parameters)
    {
      if (command == null)
        throw new ArgumentNullException("command");

      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (_Disposed)
        throw new ObjectDisposedException("AdoNetStorage");

      // The command object calls back into CreateCommand to get an IDbCommand bound to the current
      // scope's transaction.
      return command.ReadAll(CreateCommand, parameters);
    }

    /// <summary>
    /// Determines is a storage disposed.
    /// </summary>
    public bool Disposed
    {
      get { return _Disposed; }
    }

    /// <summary>
    /// Executes single statement for command T-SQL type was given.
    /// </summary>
    /// <param name="command">Command to execute.</param>
    /// <param name="parameters">Parameters for the command.</param>
    /// <param name="rowsAffected">Number of rows affected.</param>
    /// <returns>Result record.</returns>
    public TypedRecord Execute(AdoNetCommandBase command, IRecord parameters, out Int32 rowsAffected)
    {
      if (command == null)
        throw new ArgumentNullException("command");

      if (parameters == null)
        throw new ArgumentNullException("parameters");

      if (_Disposed)
        throw new ObjectDisposedException("AdoNetStorage");

      return command.Execute(CreateCommand, parameters, out rowsAffected);
    }

    /// <summary>
    /// Any non-ADO.NET command, and a null one, is rejected with ArgumentException before the
    /// public overload runs its own checks.
    /// </summary>
    TypedRecord IDataStorage.Execute(ICommand command, IRecord parameters, out Int32 rowsAffected)
    {
      var adoNetCmd = command as AdoNetCommandBase;
      if (adoNetCmd == null)
        throw new ArgumentException("Command argument has wrong type.");

      if (_Disposed)
        throw new ObjectDisposedException("AdoNetStorage");

      return Execute(adoNetCmd, parameters, out rowsAffected);
    }

    IEnumerable<TypedRecord> IDataStorage.ReadAll(ICommand command, IRecord parameters)
    {
      var adoNetCmd = command as AdoNetCommandBase;
      if (adoNetCmd == null)
        throw new ArgumentException("Command argument has wrong type.");

      return ReadAll(adoNetCmd, parameters);
    }

    /// <summary>
    /// Opens a new operation scope.
    /// </summary>
    /// <returns>The opened scope.</returns>
    public OperationScope OpenScope()
    {
      return _OperationScopeManager.OpenScope();
    }

    private DataCommandContainer CreateCommand(AdoNetCommandBase adoNetCommandBase)
    {
      if (_Disposed)
        throw new ObjectDisposedException("AdoNetStorage");

      // Evaluated on every call, so a command created inside a nested scope joins that scope's
      // transaction, not the root one.
      object scopeKey = _OperationScopeManager.Current ?? RootScope;

      IDbConnection connection = null;
      IDbTransaction transaction = null;

      // Example: two Execute calls in one scope; the first finds no entry, opens a connection and
      // transaction and stores them, the second finds the entry and reuses the same connection.
      if (ScopeConnectionPool.TryGetValue(scopeKey, out transaction))
        connection = transaction.Connection;
      else
      {
        connection = (IDbConnection)Activator.CreateInstance(typeof(TConnection));
        connection.ConnectionString = _ConnectionString;

        connection.Open();
        Log("Connection {0} is opened on scope {1}.", connection.GetHashCode(), scopeKey);

        // The transaction is stored before any command exists so later commands in this scope and
        // OnScopeExited can find it.
        transaction = connection.BeginTransaction();
        ScopeConnectionPool[scopeKey] = transaction;

        Log("Transaction {0} is started on scope {1}", transaction.GetHashCode(), scopeKey);
      }

      DataCommandContainer resultContainer;

      IDbCommand command;
      if (_DbCommandReuseCache.ContainsKey(connection)
        && _DbCommandReuseCache[connection].ContainsKey(adoNetCommandBase))
      {
        command = _DbCommandReuseCache[connection][adoNetCommandBase];
        Log("Command {0} is extracted from reuse cache.", command.GetHashCode());

        // The cached command keeps the Transaction assigned when it was created, which matches
        // because the cache is keyed by this same connection.
        resultContainer = new DataCommandContainer(command, scopeKey, CreateReaderForDataContainer, true);
      }
      else
      {
        command = connection.CreateCommand();
        Log("Command {0} is created.", command.GetHashCode());
        // Only newly created commands need the transaction set; reused ones already carry it.
        command.Transaction = transaction;

        resultContainer = new DataCommandContainer(command, scopeKey, CreateReaderForDataContainer, false);
        if (!_DbCommandReuseCache.ContainsKey(connection))
          _DbCommandReuseCache[connection] = new Dictionary<AdoNetCommandBase, IDbCommand>();
        _DbCommandReuseCache[connection][adoNetCommandBase] = command;
      }

      // Tracking plus the Disposing subscription lets OnDataCommandContainerDisposing release the
      // root transaction when the last root command finishes.
      _Commands.Add(resultContainer);
      resultContainer.Disposing += OnDataCommandContainerDisposing;

      return resultContainer;
    }

    private IDataReader CreateReaderForDataContainer(DataCommandContainer c)
    {
      try
      {
        // Passed to each container as its reader factory; any failure to open a reader is wrapped
        // in PersistingRuntimeException.
        var result = c.Command.ExecuteReader();
        Log("Data reader {0} is started on scope {1}.", result.GetHashCode(), c.OperationScope);
        return result;
      }
      catch (Exception exc)
      {
        throw new PersistingRuntimeException("Ado.Net command error: opening data reader failed.", exc);
      }
    }

    /// <summary>
    /// Closes only the container's reader; its IDbCommand stays in the reuse cache and is disposed
    /// by DisposeCachedCommands along with its connection.
    /// </summary>
    private void DisposeDataCommandContainer(DataCommandContainer container)
    {
      Debug.Assert(container != null, "container != null");

      container.Disposing -= OnDataCommandContainerDisposing;

      if (container.IsDataReaderOpened)
      {
        Log("Data reader {0} is disposed.", container.DataReader.GetHashCode());

        if (!container.DataReader.IsClosed)
          container.DataReader.Close();

        container.DataReader.Dispose();
      }
    }

    /// <summary>
    /// Drops the cache entry before disposing so a later connection never finds disposed commands;
    /// a connection with no cached commands is ignored.
    /// </summary>
    private void DisposeCachedCommands(IDbConnection connection)
    {
      Debug.Assert(connection != null, "connection != null");

      Dictionary<AdoNetCommandBase, IDbCommand> cmds;
      if (!_DbCommandReuseCache.TryGetValue(connection, out cmds))
        return;
      _DbCommandReuseCache.Remove(connection);

      foreach (var cmd in cmds.Values)
      {
        Log("Command {0} contains in reuse cache is disposed.", cmd.GetHashCode());
        cmd.Dispose();
      }
    }

    /// <summary>
    /// Finishes work with DBMS.
    /// </summary>
    public void Dispose()
    {
      if (!_Disposed)
      {
        // Set first, so a second Dispose call does nothing and CreateCommand, ReadAll and Execute
        // throw ObjectDisposedException from here on.
        _Disposed = true;
        Log("Disposing ADO.NET Storage.");

        _OperationScopeManager.ScopeExited -= OnScopeExited;

        // Disconnect from command's disposing.
        foreach (var command in _Commands)
          command.Disposing -= OnDataCommandContainerDisposing;

        var dataReaderCount = _Commands.Where(c => c.IsDataReaderOpened).Count();
        Log("There are {0} opened readers.", dataReaderCount);
        Log("There are {0} uncompleted commands. Disposing.", _Commands.Count);

        var disposeConnections = new List<IDbConnection>();
        var disposeTransactions = new List<IDbTransaction>();

        // Readers are closed before any rollback, since a transaction with an open reader on its
        // connection may refuse to end.
        foreach (var command in _Commands)
          DisposeDataCommandContainer(command);

        // Several containers share a transaction and connection; the two lists make sure each is
        // rolled back or closed only once.
        foreach (var command in _Commands)
        {
          if (command.Transaction != null)
            if (!disposeTransactions.Contains(command.Transaction))
            {
              Log("Transaction {0} is disposed.", command.Transaction.GetHashCode());
              disposeTransactions.Add(command.Transaction);
              command.Transaction.Rollback();
              command.Transaction.Dispose();
            }

          if (!disposeConnections.Contains(command.Connection))
          {
            Log("Connection {0} is disposed.", command.Connection.GetHashCode());
            disposeConnections.Add(command.Connection);
            command.Connection.Close();
            command.Connection.Dispose();
          }
        }

        // Covers scopes whose transaction is still pooled but has no tracked command left, such as
        // one whose commands were all disposed before the scope ended.
        foreach (var transaction in ScopeConnectionPool.Values)
        {
          var isTransactionDisposed = disposeTransactions.Contains(transaction);
          if (!isTransactionDisposed)
          {
            Log("Transaction {0} is not disposed by referenced command. Disposing.", transaction.GetHashCode());
            var connection = transaction.Connection;

            transaction.Dispose();
            if (!disposeConnections.Contains(connection))
            {
              Log("Connection {0} is not disposed by referenced command. Disposing.", connection.GetHashCode());
              connection.Dispose();

              disposeConnections.Add(connection);
            }
          }
        }

        // Clean up
        disposeTransactions.Clear();
        disposeConnections.Clear();

        ScopeConnectionPool.Clear();
      }
    }

    private void OnDataCommandContainerDisposing(object sender, EventArgs e)
    {
      var container = sender as DataCommandContainer;
      Debug.Assert(container != null, "command != null");

      // The assertion assumes each container is disposed once and only while tracked.
      var removed = _Commands.Remove(container);
      Debug.Assert(removed, "Command is not registered.");

      DisposeDataCommandContainer(container);

      // Containers in a real scope are left for OnScopeExited, which ends their transaction.
      if (!Equals(container.OperationScope, RootScope))
        return;

      // Get all commands bound to root scope.
      var rootScopedCommands = _Commands.Where(c => Equals(c.OperationScope, RootScope)).ToArray();

      // Example: root commands A and B are tracked; disposing A leaves B, so only a log line is
      // written; disposing B leaves none, so the root transaction and connection are disposed and
      // the next root command opens a new connection.
      if (rootScopedCommands.Count() == 0)
      {
        Log("Command bound to root scope is completed and no more command is bound to root scope. Dispose transaction and connection.");

        // Removing the root key first makes the next CreateCommand at root start a fresh
        // connection instead of reusing the disposed one.
        ScopeConnectionPool.Remove(RootScope);

        if (container.Transaction != null)
        {
          Log("Transaction {0} is disposed.", container.Transaction.GetHashCode());
          container.Transaction.Dispose();
        }

        if (container.Connection != null)
        {
          var connection = container.Connection;
          DisposeCachedCommands(connection);

          Log("Connection {0} is disposed.", connection.GetHashCode());
          connection.Dispose();
        }
      }
      else
        Log("Command bound to root scope is completed and {0} commands still bounds to root scope.", rootScopedCommands.Count());
    }

    private void OnScopeExited(object sender, OperationScopeActionEventArgs e)
    {
      // Only the pre-exit actions are handled; Completing commits and any other such action rolls
      // back.
      if (e.Action == OperationScopeAction.PostFailing ||
        e.Action == OperationScopeAction.PostCompleting)
        return;

      Log("Scope {0} is {1}.", e.CurrentScope, e.Action);

      IDbTransaction transaction = null;
      if (!ScopeConnectionPool.TryGetValue(e.CurrentScope, out transaction))
      {
        Log("Scope {0} has no database transaction assosiated.", e.CurrentScope);
        return;
      }

      // Removed before ending the transaction, so even a failed commit leaves no pooled entry for
      // this scope.
      ScopeConnectionPool.Remove(e.CurrentScope);

      // The connection is read before commit or rollback, after which the transaction no longer
      // exposes it.
      var connection = transaction.Connection;

      try
      {
        // Only readers on this scope's transaction are considered; readers of other scopes stay
        // open.
        var commands = _Commands.Where(c => c.Transaction == transaction && c.IsDataReaderOpened).ToArray();
        if (commands.Length > 0)
        {
          switch (_CommitWithOpenedReaders)
          {
            case ProcessOpenedReadersMode.ThrowException:
              foreach (var command in commands)
                DisposeDataCommandContainer(command);

              // This exception is wrapped by the catch below, so the transaction is neither
              // committed nor rolled back, but the finally block still disposes it.
              throw new PersistingRuntimeException(
                string.Format(CultureInfo.InvariantCulture,
                "Ado.Net Storage error: transaction ending failed: there are {0} data readers opened inside transaction.",
                commands.Count()));

            case ProcessOpenedReadersMode.ForciblyCloseReaders:
              Log("There are {0} opened reader running in scope {1} will be forcible closed.",
                commands.Count(), e.CurrentScope);

              foreach (var command in commands)
                DisposeDataCommandContainer(command);

              break;

            // Like ThrowException, this NotSupportedException is wrapped as an ending-transaction
            // failure.
            case ProcessOpenedReadersMode.WaitForReadersClosing:
              // This is impossible - transactions and readers are on the same thread and 
              // close happens on exit from foreach statement.
              throw new NotSupportedException();
          }
        }

        if (e.Action == OperationScopeAction.Completing)
        {
          transaction.Commit();
          Log("Transaction {0} is commited on scope {1}", transaction.GetHashCode(), e.CurrentScope);
        }
        else
        {
          transaction.Rollback();
          Log("Transaction {0} is rolled back on scope {1}", transaction.GetHashCode(), e.CurrentScope);
        }
      }
      catch (Exception exc)
      {
        throw new PersistingRuntimeException("Ado.Net Storage error: ending transaction failed.", exc);
      }
      finally
      {
        // Clean up transaction, also when commit or rollback fails.
        _Commands.RemoveAll(c => c.OperationScope == e.CurrentScope);

        // Runs after every path, including thrown exceptions, so the transaction, its cached
        // commands and its connection never outlive the scope.
        Log("Transaction {0} is disposed.", transaction.GetHashCode());
        transaction.Dispose();
        if (connection != null)
        {
          DisposeCachedCommands(connection);
          Log("Connection {0} is disposed.", connection.GetHashCode());
          connection.Dispose();
        }
      }
    }

    /// <summary>
    /// Formats with the invariant culture and only when a logger exists, so log calls cost nothing
    /// without one.
    /// </summary>
    private void Log(string formatString, params object[] arguments)
    {
      if (_Logger != null)
        _Logger.Log(this, LogCategory, string.Format(CultureInfo.InvariantCulture, formatString, arguments));
    }

    /// <summary>
    /// Passes the message unformatted, so braces in it are never read as format placeholders.
    /// </summary>
    private void Log(string message)
    {
      if (_Logger != null)
        _Logger.Log(this, LogCategory, message);
    }
  }
}
