/*
 * Builds a parameterless reader configuration with the same staged pattern as the parameterized
 * builder, but with no parameter-mapper stage. A Params object holds the completion callback and
 * the collected values, and every step shares it. The order is command, then identifier provider,
 * then end. EndReader builds a ParameterlessReaderConfiguration and returns the callback's result
 * to continue the outer chain.
 */
using System;
using OverStore.Configuration.Components;
using OverStore.Configuration.ObjectRepository.IdentifierProvider;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.ObjectRepository.Reader;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.Storage;
using OverStore.Configuration.Builder.Fluent.Components;

namespace OverStore.Configuration.Builder.Fluent
{
    /// <summary>
    /// Declared static, so it serves only as a container for the generic nested step types and is
    /// never instantiated.
    /// </summary>
    public static class ParameterlessReaderBuilder<TInstance, TIdentifier, TNextStep>
        where TInstance: class
    {
        public class Params
        {
            private readonly Func<ParameterlessReaderConfiguration<TInstance, TIdentifier>, TNextStep> _OnCompleted;

            public Params(Func<ParameterlessReaderConfiguration<TInstance, TIdentifier>, TNextStep> onCompleted)
            {
                if (ReferenceEquals(onCompleted, null))
                    throw new ArgumentNullException("onCompleted");

                _OnCompleted = onCompleted;
            }

            /// <summary>
            /// No step assigns this flag, so it is false unless set directly on Params.
            /// </summary>
            public bool UseResultsetForObjectConstruction { get; set; }

            public IComponentConfiguration<ICommand> ReadCommand { get; set; }

            public IComponentConfiguration<IIdentifierProvider<TIdentifier>> IdentifierProvider { get; set; }

            /// <summary>
            /// Properties that were never assigned pass into the configuration as null.
            /// </summary>
            private ParameterlessReaderConfiguration<TInstance, TIdentifier> CreateReader()
            {
                return new ParameterlessReaderConfiguration<TInstance, TIdentifier>
                { 
                    IdentifierProvider = IdentifierProvider, 
                    ReadCommand = ReadCommand,
                    UseResultSetForObjectConstruction = UseResultsetForObjectConstruction
                };
            }

            /// <summary>
            /// Each call builds a fresh configuration and invokes the callback again.
            /// </summary>
            public TNextStep Complete()
            {
                return _OnCompleted(CreateReader());
            }
        }

        public class SetCommandStep
        {
            private readonly Params _Parameters;

            public SetCommandStep(Params parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            public SetIdentifierProviderStep WithCommand(IComponentConfiguration<ICommand> readCommand)
            {
                if (ReferenceEquals(readCommand, null))
                    throw new ArgumentNullException("readCommand");

                _Parameters.ReadCommand = readCommand;
                return new SetIdentifierProviderStep(_Parameters);
            }

            /// <summary>
            /// Opens a command sub-chain already set to execute as a reader. Its result is routed
            /// through WithCommand, which validates it, stores it on the shared Params and returns
            /// SetIdentifierProviderStep.
            /// </summary>
            public CommandBuilder<SetIdentifierProviderStep>.CommandTypeAndTextStep ReadCommand()
            {
                return new CommandBuilder<SetIdentifierProviderStep>.ResultGettingTypeStep(
                    new CommandBuilder<SetIdentifierProviderStep>.Parameters(c => WithCommand(c))
                    ).ExecuteAsReader();
            }
        }

        public class SetIdentifierProviderStep
        {
            private readonly Params _Parameters;

            public SetIdentifierProviderStep(Params parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// Null is rejected before storing, so a reader built through the chain always has an
            /// identifier provider.
            /// </summary>
            public EndStep WithIdentifierProvider(IComponentConfiguration<IIdentifierProvider<TIdentifier>> identifierProvider)
            {
                if (ReferenceEquals(identifierProvider, null))
                    throw new ArgumentNullException("identifierProvider");

                _Parameters.IdentifierProvider = identifierProvider;
                return new EndStep(_Parameters);
            }
        }

        public class EndStep
        {
            private readonly Params _Parameters;

            public EndStep(Params parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// Delegates to Params.Complete, so the value returned is whatever the completion
            /// callback given at the start produces.
            /// </summary>
            public TNextStep EndReader()
            {
                return _Parameters.Complete();
            }
        }
    }
}
