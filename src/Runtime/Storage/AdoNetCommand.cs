/*
 * Runs one SQL text or stored procedure on an ADO.NET command that a caller's factory supplies,
 * and turns the outcome into records. ReadAll and Execute both get a DataCommandContainer from
 * createCommand, fill its parameters by name from the given record, set text and command type when
 * the command is not reused, and log it. ReadAll hands that work to a ReadResult as a delegate.
 * Execute runs at once and shapes its result by AdoCommandResultType, turning DBNull into null.
 * Execute logs failures other than PersistingRuntimeException and wraps them in one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using OverStore.Runtime.Logger;

namespace OverStore.Runtime.Storage
{
  public class AdoNetCommand : AdoNetCommandBase
  {
    private const string LogCategory = "ADONETCOMMAND";

    /// <summary>
    /// Values are later assigned by index, so this list's order must match the order in which the
    /// parameters were added to the command.
    /// </summary>
    private readonly List<AdoNetParameter> Parameters;
    private readonly CommandType CommandType;
    private readonly AdoCommandResultType ResultGettingType;
    private readonly String Sql;
    private readonly ILogger Logger;

    public AdoNetCommand(String sql,
                         CommandType commandType,
                         IEnumerable<AdoNetParameter> parameters,
                         AdoCommandResultType resultGettingType,
                         ILogger logger)
    {
      if (object.ReferenceEquals(parameters, null)) throw new ArgumentNullException("parameters");
      Parameters = parameters.ToList();
      CommandType = commandType;
      if(string.IsNullOrEmpty(sql)) throw new ArgumentNullException("sql");
      Sql = sql;
      ResultGettingType = resultGettingType;
      Logger = logger;
    }

    private static object OmitDbNulls(object value)
    {
      return DBNull.Value.Equals(value) ? null : value;
    }

    /// <summary>
    /// Reads at most one row: rowsAffected is 1 with a record of that row, or 0 with the shared
    /// empty record. Column names become case-insensitive keys, so two columns differing only in
    /// case make ToDictionary throw.
    /// </summary>
    private static TypedRecord ReadFirst(IDataReader reader, out int rowsAffected)
    {
      Debug.Assert(reader != null, "Read First from null reader.");

      rowsAffected = 0;
      if (reader.Read())
      {
        rowsAffected = 1;
        return new DictionaryTypedRecord(Enumerable.Range(0, reader.FieldCount)
                           .ToDictionary(idx => reader.GetName(idx),
                                         idx => OmitDbNulls(reader.GetValue(idx)),
                                         StringComparer.OrdinalIgnoreCase));
      }
      else
        return EmptyTypedRecord.Value;
    }

    /// <summary>
    /// Snapshots every parameter's current value after execution, keyed by name case-insensitively,
    /// with DBNull turned into null.
    /// </summary>
    private static TypedRecord RecordFromParameters(IDbCommand command)
    {
      Debug.Assert(command != null, "Command is null.");

      return new DictionaryTypedRecord(command.Parameters
        .Cast<IDbDataParameter>()
        .ToDictionary(p => p.ParameterName,
                      p => OmitDbNulls(p.Value),
                      StringComparer.OrdinalIgnoreCase));
    }

    private static String ToParametersString(IDbCommand command)
    {
      var result = (from p in command.Parameters.Cast<IDataParameter>()
                    select String.Format(CultureInfo.InvariantCulture, "{0} = {1}", p.ParameterName, p.Value)).ToArray();

      return String.Join(", ", result);
    }

    /// <summary>
    /// The detailed text is passed as a delegate, leaving it to the logger whether the string is
    /// built; with no logger nothing is logged.
    /// </summary>
    private void LogDbCommand(string action, IDbCommand command)
    {
      Func<string> logMessageComputation = () => String.Format(CultureInfo.InvariantCulture,
                                                               "COMMAND: {0}\r\nPARAMETERS: {1}",
                                                               command.CommandText, ToParametersString(command));
      if (Logger != null)
      {
        Logger.Log(this, LogCategory, action);
        Logger.Log(this, LogCategory, logMessageComputation);
      }
    }

    private IDbCommand FillDbCommandWithParameters(IDbCommand dbCommand, IRecord parameters, bool isCommandReused)
    {
      if(dbCommand == null) throw new ArgumentNullException("dbCommand");
      if (parameters == null) throw new ArgumentNullException("parameters");

      // A reused command already holds its parameters from first use, so only values are
      // refreshed; a new one gets one parameter per definition, in definition order.
      if (!isCommandReused)
      {
        foreach (var parameter in Parameters)
        {
          var dbParameter = dbCommand.CreateParameter();
          dbParameter.ParameterName = parameter.Name;
          dbParameter.DbType = parameter.DataType;
          dbParameter.Direction = parameter.Direction;
          dbCommand.Parameters.Add(dbParameter);
        }
      }

      // All values are checked before any is assigned, so an error leaves the command's values
      // untouched. Example: with definitions Id (nulls not allowed) then Name, a record lacking
      // Name throws the Name error, and one with Id null throws the Id error; a definition's
      // ErrorMessage replaces the default text.
      var parametersToSet = new object[Parameters.Count];
      for (int i = 0; i < Parameters.Count; i++)
      {
        var parameter = Parameters[i]; 
        object value;
        if (!parameters.TryGetValue(parameter.Name, out value))
        {
          var message = parameter.ErrorMessage ?? String.Format(CultureInfo.InvariantCulture, "Ado.Net Command Error: parameter with name {0} is missing.", parameter.Name);
          throw new PersistingRuntimeException(message);
        }
        else if (value == null && !parameter.AllowNull)
        {
          var message = parameter.ErrorMessage ?? (String.Format(CultureInfo.InvariantCulture,"Ado.Net Command Error: parameter with name {0} does not allow null but null value passed.", parameter.Name));
          throw new PersistingRuntimeException(message);
        }
        // ADO.NET expects DBNull.Value, not null, for a database null.
        parametersToSet[i] = value ?? DBNull.Value;
      }

      for (int i = 0; i < parametersToSet.Length; i++)
      {
        // Relies on the command holding exactly the parameters added above, in that same order.
        var dbParam = dbCommand.Parameters[i] as IDataParameter;
        dbParam.Value = parametersToSet[i];
      }     

      return dbCommand;
    }

    public override IEnumerable<TypedRecord> ReadAll(Func<AdoNetCommandBase, DataCommandContainer> createCommand, IRecord parameters)
    {
      if (createCommand == null) throw new ArgumentNullException("createCommand");
      if (parameters == null) throw new ArgumentNullException("parameters");
      // Only the argument checks run now; the container is created and filled when ReadResult
      // invokes this delegate, and a failure there disposes it before rethrowing.
      return new ReadResult(() =>
                              {
                                  var container = createCommand(this);
                                  try
                                  {
                                    IDbCommand command = FillDbCommandWithParameters(container.Command, parameters, container.IsCommandReused);
                                    if (!container.IsCommandReused)
                                    {
                                      command.CommandType = CommandType;
                                      command.CommandText = Sql;
                                    }
                                    LogDbCommand("OPEN READER", command);
                                    return container;
                                  }
                                  catch
                                  {
                                    // A container that is not handed out is disposed here, as Execute does.
                                    container.Dispose();
                                    throw;
                                  }
                              });
    }

    public override TypedRecord Execute(Func<AdoNetCommandBase, DataCommandContainer> createCommand, IRecord parameters, out int rowsAffected)
    {
      if (createCommand == null) throw new ArgumentNullException("createCommand");
      if (parameters == null) throw new ArgumentNullException("parameters");
      try
      {
        using (var container = createCommand(this))
        {
          var command = FillDbCommandWithParameters(container.Command, parameters, container.IsCommandReused);
          // Unlike ReadAll, a reused command with empty text also gets the SQL and command type.
          if (!container.IsCommandReused || string.IsNullOrEmpty(command.CommandText))
          {
            command.CommandText = Sql;
            command.CommandType = CommandType;
          }
          LogDbCommand("EXECUTE", command);
          // DataReaderResultSet returns only the first row. The merge modes combine that row with
          // the output parameters, passing the preferred source first to CompositeRecord.
          // OutputParameters returns the provider's ExecuteNonQuery count.
          switch (ResultGettingType)
          {
            case AdoCommandResultType.DataReaderResultSet:
              {
                using (var reader = command.ExecuteReader())
                {
                  return ReadFirst(reader, out rowsAffected);
                }
              }
            case AdoCommandResultType.MergePreferResultSet:
            case AdoCommandResultType.MergePreferOutputParameters:
              {
                TypedRecord resultSet = null;
                // The reader is closed before output parameters are read, since ADO.NET providers
                // commonly set output values only once the reader is closed.
                using (var reader = command.ExecuteReader())
                {
                  // In the merge modes rowsAffected is 0 or 1, counting the row read, not rows the
                  // command changed.
                  resultSet = ReadFirst(reader, out rowsAffected);
                }
                switch (ResultGettingType)
                {
                  case AdoCommandResultType.MergePreferResultSet:
                    return new CompositeRecord(resultSet, RecordFromParameters(command));
                  case AdoCommandResultType.MergePreferOutputParameters:
                    return new CompositeRecord(RecordFromParameters(command), resultSet);
                  default:
                    throw new NotSupportedException("Error in result getting type.");
                } 
              }
            case AdoCommandResultType.OutputParameters:
              {
                rowsAffected = command.ExecuteNonQuery();
                return RecordFromParameters(command);
              }
            default:
              throw new NotSupportedException("Unknown AdoCommandResultType.");
          }
        }
      }
      catch (PersistingRuntimeException)
      {
        throw;
      }
      catch (Exception ex)
      {
        if (Logger != null) Logger.Log(this, LogCategory, () => String.Format("Command execution causes exception of type {0} with message {1}\r\n", ex.GetType(), ex.Message) + ex);
        throw new PersistingRuntimeException(ex.Message, ex);
      }
    }
  }
}
