/*
 * Configures a GenericDepot from two delegates and an identifier generator configuration. The
 * delegates start with defaults. Applying an identifier does nothing, and creating an instance
 * ignores the identifier and calls TInstance's parameterless constructor. The identifier generator
 * has no default and must be set before CreateObjectDepot will run.
 */
using System;
using System.Collections.Generic;
using OverStore.Configuration.Repository.Depot.IdentifierGenerator;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.Depot;

namespace OverStore.Configuration
{
    public sealed class FunctionalDepotConfiguration<TInstance,TIdentifier> :
        Repository.Depot.IDepotConfiguration<TInstance,TIdentifier>,
        ISupportValidation
        where TInstance:class
    {
        public FunctionalDepotConfiguration()
        {
            ApplyIdentifierAction = ApplyIdentifierImpl;
            CreateWithIdentifierFunction = CreateWithIdentifierImpl;
        }

        /// <summary>
        ///     Gets or sets configuration to create <see cref="IIdentifierGenerator{TInstance,TIdentifier}"/> service. Cannot be null;
        /// </summary>
        public IIdentifierGeneratorConfiguration<TInstance, TIdentifier> IdentifierGenerator { get; set; }

        public Action<TInstance, TIdentifier> ApplyIdentifierAction { get; set; }

        public Func<TIdentifier, TInstance> CreateWithIdentifierFunction { get; set; }

        public IDepot<TInstance, TIdentifier> CreateObjectDepot(IOverStoreContext currentContext)
        {
            if (currentContext == null) throw new ArgumentNullException("currentContext");
            if (ApplyIdentifierAction == null) throw new ConfigurationException("ApplyIdentifier function is missing.", this);
            if (CreateWithIdentifierFunction == null) throw new ConfigurationException("CreateWithIdentifier function is missing.", this);
            if (IdentifierGenerator == null) throw new ConfigurationException("Identifier Generator is missing.", this);

            // Identifiers are compared with EqualityComparer<TIdentifier>.Default, so a custom
            // TIdentifier needs its own Equals and GetHashCode to be matched by value.
            return new GenericDepot<TInstance, TIdentifier>(
                ApplyIdentifierAction,
                CreateWithIdentifierFunction,
                EqualityComparer<TIdentifier>.Default,
                IdentifierGenerator.CreateGenerator(currentContext)
                );
        }

        private static void ApplyIdentifierImpl(TInstance instance, TIdentifier identifier)
        {
            //nothing to do in here.
        }

        /// <summary>
        /// Activator.CreateInstance&lt;TInstance&gt; throws MissingMethodException when TInstance
        /// has no public parameterless constructor. Such types need CreateWithIdentifierFunction
        /// set.
        /// </summary>
        private static TInstance CreateWithIdentifierImpl(TIdentifier identifier)
        {
            return Activator.CreateInstance<TInstance>();
        }

        /// <summary>
        /// CreateObjectDepot throws on the first missing part. This method instead records an error
        /// for every missing part in one result, then adds the generator's own validation as a
        /// nested result.
        /// </summary>
        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(ApplyIdentifierAction == null, "Apply identifier delegate is missing.")
                .AddError(CreateWithIdentifierFunction == null, "Create with identifier delegate is missing.")
                .AddError(IdentifierGenerator == null, "Identifier Generator is missing.")
                .ValidateToNestedResult(IdentifierGenerator);
        }        
    }
}
