/*
 * Builds a parameterized reader configuration through a fixed chain of step objects. The caller
 * creates a Param with a completion callback and wraps it in a SetCommandStep. The steps run in
 * order: read command, parameter mapper, identifier provider, end. Each step writes one value into
 * the shared Param and returns the next step around that same Param. EndReader turns the collected
 * values into a ParameterizedReaderConfiguration and returns whatever the callback produces, so
 * chaining goes back to the caller's builder.
 */
using System;
using OverStore.Configuration.Components;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.ObjectRepository.Reader;
using OverStore.Runtime.Storage;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Configuration.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Configuration.Builder.Fluent.Components;

namespace OverStore.Configuration.Builder.Fluent
{
    public class ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, TNextStep>
        where TInstance: class
        where TParameter: class
    { 
        public class Param
        {
            /// <summary>
            /// Receives the finished configuration and produces the caller's next fluent step; the
            /// constructor rejects null, so completion can always invoke it.
            /// </summary>
            private readonly Func<ParameterizedReaderConfiguration<TInstance, TIdentifier, TParameter>, TNextStep> _OnCompleted;

            public Param(Func<ParameterizedReaderConfiguration<TInstance, TIdentifier, TParameter>, TNextStep> onCompleted)
            {
                if (ReferenceEquals(onCompleted, null))
                    throw new ArgumentNullException("onCompleted");
                
                _OnCompleted = onCompleted;
            }

            /// <summary>
            /// None of the step classes set this, so it stays false unless assigned directly on the
            /// Param.
            /// </summary>
            public bool UseResultsetForObjectConstruction { get; set; }

            public IComponentConfiguration<ICommand> ReadCommand { get; set; }

            public IComponentConfiguration<IMapper<TParameter>> ParameterMapper { get; set; }

            public IComponentConfiguration<IIdentifierProvider<TIdentifier>> IdentifierProvider { get; set; }

            /// <summary>
            /// Copies the current property values into a fresh configuration object. Any value not
            /// yet set is copied as null, or false for the flag.
            /// </summary>
            private ParameterizedReaderConfiguration<TInstance, TIdentifier, TParameter> CreateParameterizedReader()
            {
                return new ParameterizedReaderConfiguration<TInstance, TIdentifier, TParameter>
                { 
                    IdentifierProvider = IdentifierProvider, 
                    ParameterMapper = ParameterMapper,
                    ReadCommand = ReadCommand,
                    UseResultSetForObjectConstruction = UseResultsetForObjectConstruction
                };
            }

            /// <summary>
            /// Each call builds a new configuration and invokes the callback again, so calling it
            /// twice yields two separate configurations.
            /// </summary>
            public TNextStep EndParameterizedReadVariant()
            {
                return _OnCompleted(CreateParameterizedReader());
            }
        }

        public class SetCommandStep
        {
            private readonly Param _Parameters;

            public SetCommandStep(Param parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            public SetMapperStep WithReadCommand(IComponentConfiguration<ICommand> command)
            {
                if (ReferenceEquals(command, null))
                    throw new ArgumentNullException("command");

                // The value is stored on the shared Param, so the later steps and the final build
                // see it.
                _Parameters.ReadCommand = command;

                return new SetMapperStep(_Parameters);
            }

            /// <summary>
            /// Starts a nested command chain that is already switched to reader execution. When
            /// that chain finishes, its command configuration goes through WithReadCommand, so the
            /// same null check and Param update apply. The caller then gets this builder's
            /// SetMapperStep back.
            /// </summary>
            public CommandBuilder<SetMapperStep>.CommandTypeAndTextStep ReadCommand()
            {
                return new CommandBuilder<SetMapperStep>.ResultGettingTypeStep(
                    new CommandBuilder<SetMapperStep>.Parameters(c => WithReadCommand(c))
                    ).ExecuteAsReader();
            }
        }

        public class SetMapperStep
        {
            private readonly Param _Parameters;

            public SetMapperStep(Param parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            public SetIdentifierProviderStep WithParametersMapper(IComponentConfiguration<IMapper<TParameter>> mapper)
            {
                if (ReferenceEquals(mapper, null))
                    throw new ArgumentNullException("mapper");

                _Parameters.ParameterMapper = mapper;
                return new SetIdentifierProviderStep(_Parameters);
            }

            /// <summary>
            /// Wraps the delegate in a DelegateMapperConfiguration. Only the read direction is
            /// supplied; the apply function ignores its arguments, so nothing is written back into
            /// the parameter object.
            /// </summary>
            public SetIdentifierProviderStep DelegateMapper(Func<TParameter, string, IRegistry, object> mapParameter)
            {
                if (ReferenceEquals(mapParameter, null))
                    throw new ArgumentNullException("mapParameter");

                return WithParametersMapper(new DelegateMapperConfiguration<TParameter> 
                { 
                    GetObjectDataFunction = mapParameter,
                    ApplyObjectDataFunction = ((data, entity, registry) => 
                    {
                    }) 
                });
            }

            /// <summary>
            /// Uses the reflection-based mapper from Component.Mapper for TParameter instead of a
            /// hand-written mapping.
            /// </summary>
            public SetIdentifierProviderStep MapParametersUsingReflection()
            {
                return WithParametersMapper(Component.Mapper.Reflection<TParameter>());
            }
        }

        public class SetIdentifierProviderStep
        {
            private readonly Param _Parameters;

            public SetIdentifierProviderStep(Param parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// This is the last value the chain collects; the returned EndStep can only finish the
            /// reader.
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
            private readonly Param _Parameters;

            public EndStep(Param parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// Passes the result of the shared Param's completion straight through, ending this
            /// chain and resuming the outer one.
            /// </summary>
            public TNextStep EndReader()
            {
                return _Parameters.EndParameterizedReadVariant();
            }
        }
    }
}
