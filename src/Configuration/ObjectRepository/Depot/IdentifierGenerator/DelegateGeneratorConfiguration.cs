/*
 * Builds an identifier generator from a caller-supplied function and a starting value.
 * CreateComponent needs a context and the function, and passes both to
 * DelegateIdentifierGenerator. Validate reports a missing function as a validation error instead
 * of throwing, so the configuration can be checked before any component is built.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;

namespace OverStore.Configuration.ObjectRepository.Depot.IdentifierGenerator
{
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes",
        Justification = "Pending")]
    public sealed class DelegateGeneratorConfiguration<TInstance, TIdentifier>
        : IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>>, ISupportValidation
        where TInstance : class
    {
        public Func<TInstance, TIdentifier, TIdentifier> NextIdentifierFunc { get; set; }
        /// <summary>
        /// If never set, this stays default(TIdentifier) and is passed to the generator unchanged;
        /// no check guards it.
        /// </summary>
        public TIdentifier StartingValue { get; set; }

        #region IComponentConfiguration<IIdentifierGenerator<TInstance,TIdentifier>> Members

        public IIdentifierGenerator<TInstance, TIdentifier> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // The missing function raises a configuration exception here, while Validate reports
            // the same condition as an error without throwing.
            if (NextIdentifierFunc == null)
                throw this.ConfigurationException("Next Identifier Func is missing.");
            return new DelegateIdentifierGenerator<TInstance, TIdentifier>(NextIdentifierFunc,
                StartingValue);
        }

        #endregion

        #region ISupportValidation Members

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(NextIdentifierFunc == null, "Next Identifier Function is missing.");
        }
        #endregion
    }
}
