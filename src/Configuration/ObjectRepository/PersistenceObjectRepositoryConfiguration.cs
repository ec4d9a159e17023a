/*
 * Assembles a PersistenceObjectRepository from a set of component configurations. Depot, Commands
 * and Mapper are required, and CreateComponent throws a configuration exception for the first one
 * missing, checked in that order. Every other part, including CallbackManager and DeferredLoader
 * from the base class, is optional and passed as null when unset. The persistence service
 * provider, data storage and scope manager are taken from the context rather than configured here.
 * The explicit validation adds the required-part checks to the base validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectRepository;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectRepository.ChangesTracker;
using OverStore.Runtime.ObjectRepository.CommandSet;
using OverStore.Runtime.ObjectRepository.Depot;
using OverStore.Runtime.ObjectRepository.Mapping;
using OverStore.Runtime.ObjectRepository.Attacher;
using OverStore.Runtime.ObjectRepository.ErrorTransformer;
using OverStore.Runtime.ObjectRepository.Reader;

namespace OverStore.Configuration.ObjectRepository
{
    /// <summary>
    /// Represents a configuration that is able to create <see cref="PersistenceObjectRepository{TInstance,TIdentifier}"/>.
    /// </summary>
    public sealed class PersistenceObjectRepositoryConfiguration<TInstance, TIdentifier> : RepositoryConfigurationBase<TInstance>, ISupportValidation
        where TInstance : class
    {
        public IComponentConfiguration<IDepot<TInstance, TIdentifier>> Depot { get; set; }

        public IComponentConfiguration<IChangesTracker<TInstance>> ChangesTracker { get; set; }

        public IComponentConfiguration<ICommandSet> Commands { get; set; }

        public IComponentConfiguration<IMapper<TInstance>> Mapper { get; set; }

        public IComponentConfiguration<IAttacher<TInstance, TIdentifier>> Attacher { get; set; }

        public IComponentConfiguration<IErrorTransformer<TInstance>> ErrorTransformer { get; set; }

        public IComponentConfiguration<IReader<TInstance, TIdentifier>> ParameterlessReader { get; set; }

        public IEnumerable<IComponentConfiguration<IReader<TInstance, TIdentifier>>> ParameterizedReaders { get; set; }

        /// <summary>
        /// The context is checked before the required parts, so a null context gives
        /// ArgumentNullException even when parts are also missing.
        /// </summary>
        public override IRepository<TInstance> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (Depot == null)
                throw this.ConfigurationException("Depot is missing.");
            if (Commands == null)
                throw this.ConfigurationException("Commands are missing.");
            if (Mapper == null)
                throw this.ConfigurationException("Mapper is missing.");

            // Arguments are evaluated left to right, so component creation runs in argument order,
            // for example CallbackManager before Depot. ParameterizedReaders is mapped with a lazy
            // Select: no reader is created here, and CreateComponent runs again for every reader
            // each time the repository enumerates the sequence.
            return new PersistenceObjectRepository<TInstance, TIdentifier>(
                context.PersistenceServiceProvider,
                CallbackManager == null ? null : CallbackManager.CreateComponent(context),
                Depot.CreateComponent(context),
                DeferredLoader == null ? null : DeferredLoader.CreateComponent(context),
                ChangesTracker == null ? null : ChangesTracker.CreateComponent(context),
                Commands.CreateComponent(context),
                context.DataStorage,
                Mapper.CreateComponent(context),
                ErrorTransformer == null ? null : ErrorTransformer.CreateComponent(context),
                Attacher == null ? null : Attacher.CreateComponent(context),
                context.ScopeManager,
                ParameterlessReader == null ? null : ParameterlessReader.CreateComponent(context),
                ParameterizedReaders == null ? default(IEnumerable<IReader<TInstance, TIdentifier>>) : ParameterizedReaders.Select(c => c.CreateComponent(context)));
        }

        /// <summary>
        /// Because this is an explicit implementation, calling Validate on the class type reaches
        /// only the base's public virtual Validate and skips these checks. The full set runs only
        /// through an ISupportValidation reference. Nested validation covers Depot, ChangesTracker,
        /// Commands and Mapper.
        /// </summary>
        ValidationResult ISupportValidation.Validate()
        {
            return this.Validate()
                .AddError(Depot == null, "Depot is null")
                .AddError(Commands == null, "Command Set is missing.")
                .AddError(Mapper == null, "Mapper is missing.")
                .ValidateToNestedResult(Depot)
                .ValidateToNestedResult(ChangesTracker)
                .ValidateToNestedResult(Commands)
                .ValidateToNestedResult(Mapper);
        }
    }
}
