/*
 * Holds the delegate that takes an identifier from a TypedRecord and wraps it in a
 * DelegateIdentifierProvider; the context is checked but not otherwise used.
 */
using System;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.ObjectRepository.IdentifierProvider
{
    /// <summary>
    /// Builds a <see cref="DelegateIdentifierProvider{TIdentifier}"/> that reads identifiers from
    /// records with a delegate.
    /// </summary>
    public sealed class DelegateIdentifierProviderConfiguration<TIdentifier> : IComponentConfiguration<IIdentifierProvider<TIdentifier>>, ISupportValidation
    {
        /// <summary>
        /// Called for each record whose identifier is needed.
        /// </summary>
        public Func<TypedRecord, TIdentifier> ProvideIdentifier { get; set; }

        public IIdentifierProvider<TIdentifier> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // Repeats the Validate rule, so building without the delegate fails here even if
            // validation was skipped.
            if (ProvideIdentifier == null)
                throw this.ConfigurationException("Provide identifier delegate is missing.");

            return new DelegateIdentifierProvider<TIdentifier>(ProvideIdentifier);
        }

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(ProvideIdentifier == null, "Provide identifier delegate is missing.");
        }
    }
}
