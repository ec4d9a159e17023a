/*
 * Holds the delegates and identifier-generator configuration needed to build a GenericDepot, which
 * creates instances and reads or writes their identifiers. Callers set the properties, may call
 * Validate to collect errors, and then call CreateComponent with a context. That call builds the
 * generator component from the same context and passes it, the creation delegate and an optional
 * identifier accessor to the depot. The constructor fills in a no-op identifier store and an
 * Activator-based factory, so only IdentifierGenerator has to be supplied before CreateComponent.
 */
using System;
using System.Collections.Generic;

using OverStore.Configuration.Validation;
using OverStore.Configuration.ObjectRepository.Accessors;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectRepository.Depot;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.OverStoreContext;


namespace OverStore.Configuration.ObjectRepository.Depot
{
    public sealed class DelegateDepotConfiguration<TInstance, TIdentifier> : IComponentConfiguration<IDepot<TInstance, TIdentifier>>, ISupportValidation where TInstance : class
    {
        #region Properties

        private IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> _IdentifierGenerator;
        private Action<TInstance, TIdentifier> _StoreIdentifierCopy;
        private Func<TInstance, TIdentifier> _GetStoredIdentifier;
        private Func<TInstance> _CreateInstanceFunction;

        #endregion
        #region Constructor

        public DelegateDepotConfiguration()
        {
            // GetStoredIdentifier stays null here, but this non-null store delegate still makes
            // CreateComponent build an accessor. That accessor reads identifiers as
            // default(TIdentifier) unless a getter is assigned.
            this.StoreIdentifierCopy = DelegateDepotConfiguration<TInstance, TIdentifier>.EmptyApplyIdentifierImpl;
            this.CreateInstanceFunction = DelegateDepotConfiguration<TInstance, TIdentifier>.DefaultCreateInstance;
        }

        #endregion
        #region IDepotConfiguration<TInstance,TIdentifier> Members

        public IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> IdentifierGenerator
        {
            get { return this._IdentifierGenerator; }
            set { _IdentifierGenerator = value; }
        }
        public Action<TInstance, TIdentifier> StoreIdentifierCopy
        {
            get
            {
                return this._StoreIdentifierCopy;
            }
            set
            {
                this._StoreIdentifierCopy = value;
            }
        }
        public Func<TInstance, TIdentifier> GetStoredIdentifier
        {
            get
            {
                return this._GetStoredIdentifier;
            }
            set
            {
                this._GetStoredIdentifier = value;
            }
        }
        public Func<TInstance> CreateInstanceFunction
        {
            get
            {
                return this._CreateInstanceFunction;
            }
            set
            {
                this._CreateInstanceFunction = value;
            }
        }

        #endregion
        #region Private Functions

        /// <summary>
        /// Fallback used by CreateComponent when GetStoredIdentifier is set but StoreIdentifierCopy
        /// is null.
        /// </summary>
        private static void DefaultApplyStoredIdentifier(TInstance instance, TIdentifier identifier)
        {
            return;
        }
        /// <summary>
        /// Fallback used by CreateComponent when only StoreIdentifierCopy is set, so reading an
        /// identifier yields default(TIdentifier), e.g. 0 for int.
        /// </summary>
        private static TIdentifier DefaultGetStoredIdentifier(TInstance instance)
        {
            return default(TIdentifier);
        }

        #endregion
        #region IConfiguration<ObjectRepository.IRepository> Members

        public IDepot<TInstance, TIdentifier> CreateComponent(IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");

            // The ConfigurationException extension wraps this configuration and the message. Both
            // checks run before the generator component is created.
            if (this.CreateInstanceFunction == null) throw this.ConfigurationException("CreateInstance function is missing.");
            if (this.IdentifierGenerator == null) throw this.ConfigurationException("Identifier Generator is missing.");

            ExpressionAccessor<TInstance, TIdentifier> accessorStrategy = null;

            // When at least one delegate is set, the missing one is filled by its default. When
            // both are null, the depot receives a null accessor.
            if ((GetStoredIdentifier != null) || (StoreIdentifierCopy != null))
                accessorStrategy =
                    new ExpressionAccessor<TInstance, TIdentifier>(
                        GetStoredIdentifier ?? DefaultGetStoredIdentifier,
                        StoreIdentifierCopy ?? DefaultApplyStoredIdentifier
                        );

            // Identifiers are compared with TIdentifier's default equality comparer, and the
            // generator component is requested from its configuration on every call.
            return new GenericDepot<TInstance, TIdentifier>(
                this.CreateInstanceFunction,
                EqualityComparer<TIdentifier>.Default,
                accessorStrategy,
                IdentifierGenerator.CreateComponent(context)
            );
        }

        #endregion
        #region ISupportValidation Members
        
        /// <summary>
        /// Problems are collected into the result rather than thrown. The generator's own
        /// validation is added as a nested result.
        /// </summary>
        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(StoreIdentifierCopy == null, "Apply identifier delegate is missing.")
                .AddError(CreateInstanceFunction == null, "Create instance delegate is missing.")
                .AddError(this.IdentifierGenerator == null, "Identifier Generator is missing.")
                .ValidateToNestedResult(this.IdentifierGenerator);
        }

        #endregion
        #region Static Helpers

        private static void EmptyApplyIdentifierImpl(TInstance instance, TIdentifier identifier)
        {
        }
        private static TInstance DefaultCreateInstance()
        {
            // Requires TInstance to have a public parameterless constructor; otherwise Activator
            // throws when the depot invokes this factory.
            return Activator.CreateInstance<TInstance>();
        }

        #endregion

    }
}
