using System;

using OverStore.Runtime.ObjectRepository.ChangesTracker;
using OverStore.Runtime.OverStoreContext;
using OverStore.Exceptions.Configuration;
using OverStore.Configuration.Validation;

namespace OverStore.Configuration.ObjectRepository.ChangesTracker
{
    /// <summary>
    /// Defines the configuration necessary to create a <see cref="DelegateChangesTracker{TInstance,TIdentifier,TState}" />.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance.</typeparam>
    /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
    /// <typeparam name="TState">The type of the state object.</typeparam>
    public sealed class DelegateChangesTrackerConfiguration<TInstance, TIdentifier, TState>
        : IComponentConfiguration<IChangesTracker<TInstance>>, ISupportValidation
        where TInstance : class
        where TState : IEquatable<TState>
    {
        /// <summary>
        /// Gets or sets the get state delegate.
        /// </summary>
        /// <value>The get state func.</value>
        public Func<TInstance, TState> GetStateFunc { get; set; }

        /// <summary>
        /// Creates a new instance of a <see cref="DelegateChangesTracker{TInstance,TIdentifier,TState}"/>.
        /// </summary>
        /// <param name="context">The context. </param>
        /// <returns>A new instance of a <see cref="DelegateChangesTracker{TInstance,TIdentifier,TState}" />.</returns>
        public IChangesTracker<TInstance> CreateComponent(IOverStoreContext context)
        {
            // The context is needed because the tracker is bound to the context's persistence
            // service provider.
            if (context == null)
                throw new ArgumentNullException("context");
            // Checked again here even though Validate reports the same problem, because creation
            // can happen without validation and a missing delegate would otherwise fail only
            // later, when tracking starts.
            if (GetStateFunc == null)
                throw ConfigurationExceptionExtension.ConfigurationException<DelegateChangesTrackerConfiguration<TInstance, TIdentifier, TState>>(this, "GetStateFunc function is null");

            // TState must be IEquatable, presumably so the tracker can compare a stored state with
            // a fresh one to detect changes.
            return new DelegateChangesTracker<TInstance, TIdentifier, TState>(context.PersistenceServiceProvider, GetStateFunc);
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns>A <see cref="ValidationResult" /> that indicates the problems in this instance.</returns>
        public ValidationResult Validate()
        {
            // The result collects the error rather than throwing, so configuration problems can be
            // reported together.
            return new ValidationResult(this)
                .AddError(GetStateFunc == null, "Get dump delegate is missing.");
        }
    }
}
