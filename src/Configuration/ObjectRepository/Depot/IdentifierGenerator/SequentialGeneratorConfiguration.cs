/*
 * Configures an integer sequential identifier generator: callers set StartingValue and Increment,
 * and CreateComponent checks the context and the increment, then builds a SequentialGenerator from
 * those two values. Validate reports the same zero-increment rule as a ValidationResult error
 * instead of throwing, so a configuration can be checked before any component is built.
 */
using System;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;

namespace OverStore.Configuration.ObjectRepository.Depot.IdentifierGenerator
{
    public sealed class SequentialGeneratorConfiguration<TInstance> : IComponentConfiguration<IIdentifierGenerator<TInstance, int>>, ISupportValidation
        where TInstance : class
    {
        public SequentialGeneratorConfiguration()
        {
            // Defaulting to 1 lets a freshly constructed configuration pass both the Validate
            // check and the CreateComponent check without Increment being set.
            Increment = 1;
        }

        /// <summary>
        /// Gets or sets the starting value.
        /// </summary>
        /// <value>The starting value.</value>
        public int StartingValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the increment.
        /// </summary>
        /// <value>The increment.</value>
        public int Increment
        {
            get;
            set;
        }

        public IIdentifierGenerator<TInstance, int> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            // Zero is rejected here even if Validate was never called.
            if (this.Increment == 0)
                throw this.ConfigurationException("Increment should be different than zero.");

            return new SequentialGenerator<TInstance, int>(StartingValue, Increment);
        }

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(this.Increment == 0, "Increment value should be different than zero.");
        }
    }
}
