/*
 * Builds a hand-written command set whose step types force a fixed order. Each step's method opens
 * a nested CommandBuilder whose continuation stores the finished command in the shared
 * TableCommandSetConfiguration and returns the next step type. Because of this, the set can only
 * be completed after all four commands are given. The delete command's continuation calls
 * Complete, which hands the set to the outer continuation.
 */
using System;
using OverStore.Configuration.ObjectRepository.CommandSet;
using OverStore.Runtime.ObjectRepository.CommandSet;

namespace OverStore.Configuration.Builder.Fluent.Components
{
    /// <summary>
    /// Fluent chain for a command set written by hand, in the order select, insert, update, delete;
    /// the set is handed to the continuation when the delete command ends.
    /// </summary>
    public static class CommandSetBuilder<TNextStep>
    {
        /// <summary>
        /// The command set every step fills in.
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// Receives the finished command set once the delete command ends.
            /// </summary>
            private readonly Func<IComponentConfiguration<ICommandSet>, TNextStep> _OnCompleted;
            /// <summary>
            /// The one command set that all four steps fill in.
            /// </summary>
            private readonly TableCommandSetConfiguration _CommandSet = new TableCommandSetConfiguration();

            public Parameters(Func<IComponentConfiguration<ICommandSet>, TNextStep> onCompleted)
            {
                if (ReferenceEquals(onCompleted, null))
                    throw new ArgumentNullException("onCompleted");

                _OnCompleted = onCompleted;
            }

            internal TableCommandSetConfiguration CommandSet
            {
                get { return _CommandSet; }
            }

            /// <summary>
            /// Passes the same set object on every call.
            /// </summary>
            public TNextStep Complete()
            {
                return _OnCompleted(_CommandSet);
            }
        }

        public class SelectCommandStep
        {
            private readonly Parameters _Parameters;

            public SelectCommandStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// No result-type step is offered here: the select command is always read as a reader,
            /// and the chain starts at the text step.
            /// </summary>
            public CommandBuilder<InsertCommandStep>.CommandTypeAndTextStep SelectCommand()
            {
                return new CommandBuilder<InsertCommandStep>.ResultGettingTypeStep(
                    new CommandBuilder<InsertCommandStep>.Parameters(c =>
                    {
                        // Stores the select command, then returns the insert step over the same
                        // Parameters.
                        _Parameters.CommandSet.CustomSelect = c;
                        return new InsertCommandStep(_Parameters);
                    })).ExecuteAsReader();
            }
        }

        public class InsertCommandStep
        {
            private readonly Parameters _Parameters;

            public InsertCommandStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// Insert, update and delete leave the result type to the caller; the example passes
            /// OutputParameters.
            /// </summary>
            public CommandBuilder<UpdateCommandStep>.ResultGettingTypeStep InsertCommand()
            {
                return new CommandBuilder<UpdateCommandStep>.ResultGettingTypeStep(
                    new CommandBuilder<UpdateCommandStep>.Parameters(c =>
                    {
                        // Stores the insert command and advances to the update step.
                        _Parameters.CommandSet.CustomInsert = c;
                        return new UpdateCommandStep(_Parameters);
                    }));
            }
        }

        public class UpdateCommandStep
        {
            private readonly Parameters _Parameters;

            public UpdateCommandStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            public CommandBuilder<DeleteCommandStep>.ResultGettingTypeStep UpdateCommand()
            {
                return new CommandBuilder<DeleteCommandStep>.ResultGettingTypeStep(
                    new CommandBuilder<DeleteCommandStep>.Parameters(c =>
                    {
                        // Stores the update command and advances to the delete step.
                        _Parameters.CommandSet.CustomUpdate = c;
                        return new DeleteCommandStep(_Parameters);
                    }));
            }
        }

        public class DeleteCommandStep
        {
            private readonly Parameters _Parameters;

            public DeleteCommandStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// This nested builder is typed with the outer TNextStep, so ending the delete command
            /// returns to the caller's chain rather than to another step here.
            /// </summary>
            public CommandBuilder<TNextStep>.ResultGettingTypeStep DeleteCommand()
            {
                return new CommandBuilder<TNextStep>.ResultGettingTypeStep(
                    new CommandBuilder<TNextStep>.Parameters(c =>
                    {
                        _Parameters.CommandSet.CustomDelete = c;
                        // Completing here is what hands the set on; until the delete command ends,
                        // the continuation is never called.
                        return _Parameters.Complete();
                    }));
            }
        }
    }
}
