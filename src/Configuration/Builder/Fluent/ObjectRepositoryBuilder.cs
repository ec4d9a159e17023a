namespace OverStore.Configuration.Builder.Fluent
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using OverStore.Configuration.Components;
    using OverStore.Configuration.ObjectRepository;
    using OverStore.Configuration.ObjectRepository.Attacher;
    using OverStore.Configuration.ObjectRepository.CallbackManager;
    using OverStore.Configuration.ObjectRepository.ChangesTracker;
    using OverStore.Configuration.ObjectRepository.CommandSet;
    using OverStore.Configuration.Builder.Fluent.Components;
    using OverStore.Configuration.ObjectRepository.Depot;
    using OverStore.Configuration.ObjectRepository.ErrorTransformer;
    using OverStore.Configuration.ObjectRepository.Mapping;
    using OverStore.Configuration.ObjectRepository.Reader;
    using OverStore.Runtime.ObjectRepository.Attacher;
    using OverStore.Runtime.ObjectRepository.CallbackManager;
    using OverStore.Runtime.ObjectRepository.ChangesTracker;
    using OverStore.Runtime.ObjectRepository.CommandSet;
    using OverStore.Runtime.ObjectRepository.DeferredLoader;
    using OverStore.Runtime.ObjectRepository.Depot;
    using OverStore.Runtime.ObjectRepository.ErrorTransformer;
    using OverStore.Runtime.ObjectRepository.Mapping;
    using OverStore.Runtime.ObjectRepository.Reader;
    using OverStore.Runtime.PersistenceServiceProvider;


    /// <summary>
    /// Provides compile-time safety when configuring an object repository.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instances stored in the repository.</typeparam>
    /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
    public static class ObjectRepositoryBuilder<TInstance, TIdentifier>
        where TInstance : class
    {
        /// <summary>
        /// Provides the parameters for creating the object repository.</summary>
        public class BuilderParameters
        {
            /// <summary>
            /// Each step receives this same object and fills in its own slot, so a value set
            /// earlier stays in place until Complete copies everything.
            /// </summary>
            private readonly OverStoreConfigurationBuilder.RepositoryStep _RepositoryStep;

            /// <summary>
            /// Initializes a new instance of the <see cref="BuilderParameters"/> class.
            /// </summary>
            /// <param name="repositoryStep">
            /// The repository step.
            /// </param>
            public BuilderParameters(OverStoreConfigurationBuilder.RepositoryStep repositoryStep)
            {
                if (repositoryStep == null)
                {
                    throw new ArgumentNullException("repositoryStep");
                }

                this._RepositoryStep = repositoryStep;
                // Starts empty so ParameterizedReader can append without a null check;
                // CreateRepository hands this same list on rather than a copy.
                this.ParameterizedReaders = new List<IComponentConfiguration<IReader<TInstance, TIdentifier>>>();
            }    
            
            /// <summary>
            /// Gets or sets the callback manager.
            /// </summary>
            /// <value>
            /// The callback manager.
            /// </value>
            public IComponentConfiguration<ICallbackManager<TInstance>> CallbackManager { get; set; }

            /// <summary>
            /// Gets or sets the deferred loader.
            /// </summary>
            /// <value>
            /// The deferred loader.
            /// </value>
            public IComponentConfiguration<IDeferredLoader<TInstance>> DeferredLoader { get; set; }

            /// <summary>
            /// Gets or sets the depot.
            /// </summary>
            /// <value>
            /// The depot.
            /// </value>
            public IComponentConfiguration<IDepot<TInstance, TIdentifier>> Depot { get; set; }

            /// <summary>
            /// Gets or sets the mapper.
            /// </summary>
            /// <value>
            /// The mapper.
            /// </value>
            public IComponentConfiguration<IMapper<TInstance>> Mapper { get; set; }

            /// <summary>
            /// Gets or sets the object repository commands.
            /// </summary>
            /// <value>
            /// The object repository commands.
            /// </value>
            public IComponentConfiguration<ICommandSet> Commands { get; set; }

            /// <summary>
            /// Gets or sets the changes tracker.
            /// </summary>
            /// <value>
            /// The changes tracker.
            /// </value>
            public IComponentConfiguration<IChangesTracker<TInstance>> ChangesTracker { get; set; }

            /// <summary>
            /// Gets or sets the error transformer.
            /// </summary>
            /// <value>
            /// The error transformer.
            /// </value>
            public IComponentConfiguration<IErrorTransformer<TInstance>> ErrorTransformer { get; set; }

            /// <summary>
            /// Gets or sets the attacher; it stays null when AttacherStep receives null.
            /// </summary>
            public IComponentConfiguration<IAttacher<TInstance, TIdentifier>> Attacher { get; set; }

            /// <summary>
            /// Gets or sets the parameterless reader.
            /// </summary>
            /// <value>
            /// The parameterless reader.
            /// </value>
            public IComponentConfiguration<IReader<TInstance, TIdentifier>> ParameterlessReader { get; set; }

            /// <summary>
            /// Gets the parameterized readers.
            /// </summary>
            /// <value>
            /// The parameterized readers.
            /// </value>
            public List<IComponentConfiguration<IReader<TInstance, TIdentifier>>> ParameterizedReaders { get; private set; }

            /// <summary>
            /// Creates an instance of the repository.
            /// </summary>
            /// <returns>The newly created repository.</returns>
            public PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier> CreateRepository()
            {
                // Copies the references as they are, so slots never assigned (callback manager,
                // deferred loader, changes tracker, error transformer, attacher, readers) stay
                // null in the result.
                return new PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier>
                              {
                                  CallbackManager = this.CallbackManager,
                                  ChangesTracker = this.ChangesTracker,
                                  Commands = this.Commands,
                                  DeferredLoader = this.DeferredLoader,
                                  Depot = this.Depot,
                                  ErrorTransformer = this.ErrorTransformer,
                                  Mapper = this.Mapper,
                                  Attacher = this.Attacher,
                                  ParameterlessReader = this.ParameterlessReader,
                                  ParameterizedReaders = this.ParameterizedReaders
                              };
            }

            /// <summary>
            /// Creates the repository and adds it to the <see cref="OverStoreConfiguration"/>.
            /// </summary>
            /// <returns>The repository builder.</returns>
            public OverStoreConfigurationBuilder.RepositoryStep Complete()
            {
                // Each call adds a new repository configuration, so calling Complete twice
                // registers two repositories built from the same parameters.
                _RepositoryStep.AddRepository(CreateRepository());
                return _RepositoryStep;
            }
        }

        /// <summary>
        /// Wizard step for configuring the callback manager.
        /// </summary>
        public class CallbackManagerStep
        {
            private readonly BuilderParameters _Params;

            /// <summary>
            /// Initializes a new instance of the <see cref="CallbackManagerStep"/> class.
            /// </summary>
            /// <param name="parameters">The parameters.</param>
            public CallbackManagerStep(BuilderParameters parameters)
            {
                // Only a debug assertion; in release builds a null would surface later as a
                // NullReferenceException when a With method runs.
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// With callback management.
            /// </summary>
            /// <param name="callbackManager">The callback manager.</param>
            /// <returns>The repository builder.</returns>
            public DeferredLoaderStep WithCallback(IComponentConfiguration<ICallbackManager<TInstance>> callbackManager)
            {
                // Null is accepted and leaves the repository with no callback manager.
                this._Params.CallbackManager = callbackManager;
                return new DeferredLoaderStep(this._Params);
            }

            /// <summary>
            /// Adds a persistence operation callback function.
            /// </summary>
            /// <param name="callbackFunction">The callback function.</param>
            /// <returns>The repository builder.</returns>
            /// <exception cref="System.ArgumentNullException">Thrown if the callbackFunction is null.</exception>
            public DeferredLoaderStep AddCallback(Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool> callbackFunction)
            {
                if (callbackFunction == null)
                {
                    throw new ArgumentNullException("callbackFunction");
                }

                // A single callback manager slot holds every callback, so repeated calls
                // accumulate them in one composite rather than replacing the earlier ones.
                var composite = this._Params.CallbackManager as CompositeCallbackManagerConfiguration<TInstance>;

                if (null == composite)
                {
                    composite = new CompositeCallbackManagerConfiguration<TInstance>();

                    // A manager set earlier through WithCallback is kept as the first member of
                    // the new composite, so it still runs alongside the added delegates.
                    if (this._Params.CallbackManager != null)
                    {
                        // If the existing manager is already a composite, this branch is skipped
                        // and delegates are appended to that same composite, including one
                        // supplied by the caller through WithCallback.
                        composite.Callbacks.Add(this._Params.CallbackManager);
                    }

                    this._Params.CallbackManager = composite;
                }

                // Each call adds its own delegate configuration, so two calls with the same
                // function register it twice.
                composite.Callbacks.Add(new DelegateCallbackManagerConfiguration<TInstance>
                    {
                        CallbackDelegates = new[] { callbackFunction }
                    });

                // Any AddCallback overload moves on to the deferred loader step, so callbacks can
                // be chained only by calling AddCallback on the same CallbackManagerStep again
                // before moving on.
                return new DeferredLoaderStep(this._Params);
            }

            /// <summary>
            /// Overload for callbacks that do not need the persistence service provider; the
            /// provider argument is ignored.
            /// </summary>
            public DeferredLoaderStep AddCallback(Func<TInstance, PersistenceOperation, bool> callbackFunction)
            {
                // Checked here because the wrapping lambda is never null, so the inner overload
                // could not detect a null function.
                if (callbackFunction == null)
                {
                    throw new ArgumentNullException("callbackFunction");
                }

                // Wraps the two-argument function in the three-argument form so both overloads
                // share the composite logic.
                return this.AddCallback((entity, operation, provider) => callbackFunction(entity, operation));
            }
        }

        /// <summary>
        /// Wizard step for configuring the deferred loader; it always follows the callback step and
        /// leads to the depot step.
        /// </summary>
        public class DeferredLoaderStep
        {
            private readonly BuilderParameters _Params;

            public DeferredLoaderStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// Null is accepted here; unlike the depot, mapper and commands steps, this slot is
            /// optional.
            /// </summary>
            public DepotStep WithDeferredLoader(IComponentConfiguration<IDeferredLoader<TInstance>> deferredLoader)
            {
                this._Params.DeferredLoader = deferredLoader;
                return new DepotStep(this._Params);
            }    
        }

        /// <summary>
        /// Wizard step for configuring the depot.
        /// </summary>
        public class DepotStep
        {
            private readonly BuilderParameters _Params;

            /// <summary>
            /// Initializes a new instance of the <see cref="DepotStep"/> class.
            /// </summary>
            /// <param name="parameters">The parameters.</param>
            public DepotStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// With depot.
            /// </summary>
            /// <param name="depot">The depot.</param>
            /// <returns>The repository builder.</returns>
            /// <exception cref="System.ArgumentNullException">Thrown when the depot is null.</exception>
            public MapperStep WithDepot(IComponentConfiguration<IDepot<TInstance, TIdentifier>> depot)
            {
                // Depot is required: a null is rejected here so that it is not carried into the
                // finished configuration.
                if (depot == null)
                {
                    throw new ArgumentNullException("depot");
                }

                this._Params.Depot = depot;
                return new MapperStep(this._Params);
            }
        }

        /// <summary>
        /// Wizard step for configuring the mapper.
        /// </summary>
        public class MapperStep
        {
            private readonly BuilderParameters _Params;

            /// <summary>
            /// Initializes a new instance of the <see cref="MapperStep"/> class.
            /// </summary>
            /// <param name="parameters">The parameters.</param>
            public MapperStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// With mapping.
            /// </summary>
            /// <param name="mapper">The mapper.</param>
            /// <returns>The repository builder.</returns>
            /// <exception cref="System.ArgumentNullException">Thrown when mapper is null.</exception>
            public CommandsStep WithMapper(IComponentConfiguration<IMapper<TInstance>> mapper)
            {
                // Mapper is required, checked the same way as the depot.
                if (mapper == null)
                {
                    throw new ArgumentNullException("mapper");
                }

                this._Params.Mapper = mapper;
                return new CommandsStep(this._Params);
            }
        }

        /// <summary>
        /// Wizard step for configuring the commands.
        /// </summary>
        public class CommandsStep
        {
            private readonly BuilderParameters _Params;

            /// <summary>
            /// Initializes a new instance of the <see cref="CommandsStep"/> class.
            /// </summary>
            /// <param name="parameters">The parameters.</param>
            public CommandsStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// With commands.
            /// </summary>
            /// <param name="commands">The commands.</param>
            /// <returns>The repository builder.</returns>
            /// <exception cref="System.ArgumentNullException">Thrown when the commands is null.</exception>
            public ChangesTrackerStep WithCommands(IComponentConfiguration<ICommandSet> commands)
            {
                // Commands are required; CommandSet reaches this check too, since its builder
                // finishes by calling this method.
                if (commands == null)
                {
                    throw new ArgumentNullException("commands");
                }

                this._Params.Commands = commands;
                return new ChangesTrackerStep(this._Params);
            }

            /// <summary>
            /// Defines the command set.
            /// </summary>
            /// <returns>A wizard to define the command set.</returns>
            public CommandSetBuilder<ChangesTrackerStep>.SelectCommandStep CommandSet()
            {
                // The command set wizard ends by passing its result to WithCommands, which returns
                // the changes tracker step and keeps the fixed step order.
                return new CommandSetBuilder<ChangesTrackerStep>.SelectCommandStep(
                    new CommandSetBuilder<ChangesTrackerStep>.Parameters(
                    c => this.WithCommands(c)));
            }
        }

        /// <summary>
        /// Wizard step for configuring the changes tracker.
        /// </summary>
        public class ChangesTrackerStep
        {
            private readonly BuilderParameters _Params;

            /// <summary>
            /// Initializes a new instance of the <see cref="ChangesTrackerStep"/> class.
            /// </summary>
            /// <param name="parameters">The parameters.</param>
            public ChangesTrackerStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// With changes tracking.
            /// </summary>
            /// <param name="changesTracker">The changes tracker.</param>
            /// <returns>The repository builder.</returns>
            public ErrorTransformerStep WithChangesTracker(IComponentConfiguration<IChangesTracker<TInstance>> changesTracker)
            {
                // Null is accepted and leaves the repository without change tracking.
                this._Params.ChangesTracker = changesTracker;
                return new ErrorTransformerStep(this._Params);
            }
        }

        /// <summary>
        /// Wizard step for configuring the error transformer.
        /// </summary>
        public class ErrorTransformerStep
        {
            private readonly BuilderParameters _Params;

            /// <summary>
            /// Initializes a new instance of the <see cref="ErrorTransformerStep"/> class.
            /// </summary>
            /// <param name="parameters">The parameters.</param>
            public ErrorTransformerStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// Sets the error transformer, which may be null, and moves on to the attacher step.
            /// </summary>
            public AttacherStep WithErrorTransforming(IComponentConfiguration<IErrorTransformer<TInstance>> errorTransformer)
            {
                this._Params.ErrorTransformer = errorTransformer;
                return new AttacherStep(this._Params);
            }

            /// <summary>
            /// Defines the exception transformation.
            /// </summary>
            /// <returns>
            /// A wizard to define the exception transformation.
            /// </returns>
            public ErrorTransformerBuilder<TInstance, AttacherStep>.MatchErrorTransformerStep ErrorTransform()
            {
                // Starts from an empty match configuration that the returned wizard fills; it is
                // stored only when that wizard calls WithErrorTransforming.
                var config = new MatchErrorTransformerConfiguration<TInstance>();

                return new ErrorTransformerBuilder<TInstance, AttacherStep>.MatchErrorTransformerStep(config, c => this.WithErrorTransforming(c));
            }
        }

        /// <summary>
        /// Wizard step for configuring the attacher, the last component before readers are defined.
        /// </summary>
        public class AttacherStep
        {
            private readonly BuilderParameters _Params;

            public AttacherStep(BuilderParameters parameters)
            {
                Debug.Assert(parameters != null, "parameters != null");

                this._Params = parameters;
            }

            /// <summary>
            /// Null is accepted and leaves the repository without an attacher.
            /// </summary>
            public EndRepositoryStep WithAttacher(IComponentConfiguration<IAttacher<TInstance, TIdentifier>> attacher)
            {
                this._Params.Attacher = attacher;
                return new EndRepositoryStep(this._Params);
            }
        }


        /// <summary>
        /// Wizard step for controlling the configuration process..
        /// </summary>
        public class EndRepositoryStep
        {
            private readonly BuilderParameters _Params;

            /// <summary>
            /// Initializes a new instance of the <see cref="EndRepositoryStep"/> class.
            /// </summary>
            /// <param name="parameters">The parameters.</param>
            /// <exception cref="System.ArgumentNullException">Thrown if parameters is null.</exception>
            public EndRepositoryStep(BuilderParameters parameters)
            {
                // Unlike the earlier steps, this constructor checks null in release builds as
                // well, because this step is the one that ends the repository definition.
                if (parameters == null)
                {
                    throw new ArgumentNullException("parameters");
                }

                this._Params = parameters;
            }

            /// <summary>
            /// Configures a parameterless reader for this repository.
            /// </summary>
            /// <param name="useResultsetForObjectConstruction">
            /// if set to <c>true</c> use the resultset for object construction instead of the mapper.</param>
            /// <returns>
            /// The back reference to this step.
            /// </returns>
            public ParameterlessReaderBuilder<TInstance, TIdentifier, EndRepositoryStep>.SetCommandStep ParameterlessReader(bool useResultsetForObjectConstruction)
            {
                // The callback stores the finished reader and returns this step so more readers
                // can follow; a second parameterless reader replaces the first.
                var parameters = new ParameterlessReaderBuilder<TInstance, TIdentifier, EndRepositoryStep>.Params(
                        r =>
                            {
                                this._Params.ParameterlessReader = r;
                                return this;
                            })
                            {
                                UseResultsetForObjectConstruction = useResultsetForObjectConstruction
                            };

                return new ParameterlessReaderBuilder<TInstance, TIdentifier, EndRepositoryStep>
                    .SetCommandStep(parameters);
            }

            /// <summary>
            /// Adds an additional parameterized reader for this repository.
            /// </summary>
            /// <typeparam name="TParameter">
            /// The parameters object.</typeparam>
            /// <param name="useResultsetForObjectConstruction">
            /// if set to <c>true</c> use the resultset for object construction instead of the mapper.</param>
            /// <returns>
            /// The back reference to this step.
            /// </returns>
            public ParameterizedReaderBuilder<TInstance, 
                TIdentifier, 
                TParameter, 
                EndRepositoryStep>.SetCommandStep ParameterizedReader<TParameter>(
                    bool useResultsetForObjectConstruction)
                where TParameter : class
            {
                var parameters = new ParameterizedReaderBuilder<TInstance, 
                    TIdentifier, 
                    TParameter, 
                    EndRepositoryStep>.Param(
                        r =>
                            {
                                // Parameterized readers are appended, so each call adds another
                                // reader and none is replaced.
                                this._Params.ParameterizedReaders.Add(r);
                                return this;
                            })
                            {
                                UseResultsetForObjectConstruction = useResultsetForObjectConstruction
                            };

                return new ParameterizedReaderBuilder<TInstance, 
                    TIdentifier, 
                    TParameter,
                    EndRepositoryStep>.SetCommandStep(parameters);
            }

            /// <summary>
            /// Ends the repository definition, registers it with the configuration and returns the
            /// step for defining the next repository.
            /// </summary>
            public OverStoreConfigurationBuilder.RepositoryStep EndObjectRepository()
            {
                return this._Params.Complete();
            }
        }
    }
}
