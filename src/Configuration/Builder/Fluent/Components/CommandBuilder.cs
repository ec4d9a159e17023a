/*
 * Builds one ADO.NET command configuration through a chain of step classes. The chain first sets
 * the result type, then the command text, then the parameters, and ends with EndCommand. Every
 * step holds the same Parameters object, which owns the single AdoNetCommandConfiguration being
 * filled. EndCommand hands that configuration to the continuation and returns whatever the
 * continuation returns, so the builder can sit inside a larger chain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using OverStore.Configuration.Storage;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Builder.Fluent.Components
{
    /// <summary>
    /// Fluent chain for an ADO.NET command: result type, then command text, then parameters, then
    /// end; the finished command is handed to the continuation.
    /// </summary>
    public static class CommandBuilder<TNextStep>
    {
        /// <summary>
        /// The command configuration every step fills in.
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// Continuation that turns the finished command into the caller's next step.
            /// </summary>
            private readonly Func<IComponentConfiguration<ICommand>, TNextStep> _OnCompleted;
            /// <summary>
            /// The single command that every step writes into.
            /// </summary>
            private readonly AdoNetCommandConfiguration _Command = new AdoNetCommandConfiguration();
            private readonly List<AdoNetParameter> _Parameters = new List<AdoNetParameter>();

            public Parameters(Func<IComponentConfiguration<ICommand>, TNextStep> onCompleted)
            {
                if (ReferenceEquals(onCompleted, null))
                    throw new ArgumentNullException("onCompleted");

                _OnCompleted = onCompleted;
                // The command holds this very list, so parameters added later through
                // CommandParameters show up in the command without further copying.
                _Command.Parameters = _Parameters;
            }

            internal AdoNetCommandConfiguration Command
            {
                get { return _Command; }
            }

            internal List<AdoNetParameter> CommandParameters
            {
                get { return _Parameters; }
            }

            /// <summary>
            /// Passes the same command object on each call, so calling it twice hands over one
            /// configuration twice.
            /// </summary>
            public TNextStep Complete()
            {
                return _OnCompleted(_Command);
            }
        }

        public class ResultGettingTypeStep
        {
            private readonly Parameters _Parameters;

            public ResultGettingTypeStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// The command's record is the first row of its result set.
            /// </summary>
            public CommandTypeAndTextStep ExecuteAsReader()
            {
                // Shortcut for the reader result type; the select step of the command set builder
                // uses it.
                return ExecuteWithResult(AdoCommandResultType.DataReaderResultSet);
            }

            public CommandTypeAndTextStep ExecuteWithResult(AdoCommandResultType resultType)
            {
                // Records the result type and moves on to the text step.
                _Parameters.Command.ResultType = resultType;
                return new CommandTypeAndTextStep(_Parameters);
            }
        }

        public class CommandTypeAndTextStep
        {
            private readonly Parameters _Parameters;

            public CommandTypeAndTextStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            public ParametersStep UseSqlCommand(string sql)
            {
                return WithText(CommandType.Text, sql);
            }

            public ParametersStep UseStoredProcedure(string procedureName)
            {
                return WithText(CommandType.StoredProcedure, procedureName);
            }

            /// <summary>
            /// Both UseSqlCommand and UseStoredProcedure end here; they differ only in the
            /// CommandType they store.
            /// </summary>
            private ParametersStep WithText(CommandType commandType, string text)
            {
                // Empty text is rejected as well as null, both with ArgumentNullException.
                if (string.IsNullOrEmpty(text))
                    throw new ArgumentNullException("text");

                _Parameters.Command.CommandType = commandType;
                _Parameters.Command.Sql = text;
                return new ParametersStep(_Parameters);
            }
        }

        public class ParametersStep
        {
            private readonly Parameters _Parameters;

            public ParametersStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// Declares the next parameter; parameters keep the order they are declared in.
            /// </summary>
            public ParametersStep Parameter(string name, DbType dataType, bool allowNull)
            {
                // AdoNetParameter takes allowNull before dataType, which is not the order this
                // method's arguments use.
                _Parameters.CommandParameters.Add(new AdoNetParameter(name, allowNull, dataType));
                // Returning the same step lets any number of parameters be chained before
                // EndCommand.
                return this;
            }

            public TNextStep EndCommand()
            {
                return _Parameters.Complete();
            }
        }
    }
}
