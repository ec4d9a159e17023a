using System;
using OverStore.Configuration.Repository.Depot.IdentifierGenerator;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.Repository.Depot.IdentifierGenerator;

namespace OverStore.Configuration.Repository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Exposes sequential identifier generators configuration. Sequential generator
    /// supports only int identifiers.
    /// </summary>
    public sealed class SequentialGeneratorConfiguration<TInstance> : IIdentifierGeneratorConfiguration<TInstance, int>, ISupportValidation where TInstance : class
    {
        #region Constructor(s)
        /// <summary>
        /// Creates new instance of sequential generator's configuration.
        /// </summary>
        public SequentialGeneratorConfiguration()
        {
            // Defaults to a step of 1. StartingValue keeps the int default of 0 unless it is set.
            Increment = 1;
        }
        #endregion


        #region Sequential generator's properties
        /// <summary>
        /// Gets or sets starting value of generator. Next identifier will be calculateed
        /// from this value.
        /// </summary>
        public int StartingValue
        { get; set; }
        /// <summary>
        /// Gets or sets increment. It's also called (may not be so accurate)
        /// a step value. Each next identifier will be calculated by adding 
        /// increment value to previously generated identifier. 
        /// </summary>
        public int Increment
        { get; set; }
        #endregion
        #region IIdentifierGeneratorConfiguration<TInstance,TIdentifier> Members

        /// <summary>
        /// Creates sequential generator.
        /// </summary>
        public IIdentifierGenerator<TInstance, int> CreateGenerator(Runtime.OverStoreContext.IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            // A zero increment would produce the same identifier every time, so it is rejected
            // here and also reported by Validate. Negative increments are allowed, for example
            // start 10, step -2.
            if (Increment == 0)
                throw new ConfigurationException("Increment should be different than zero.", this);

            // StartingValue and Increment are read when the generator is created. Changing them
            // later does not affect generators already built.
            return new SequentialGenerator<TInstance>(StartingValue, Increment);
        }

        #endregion

        #region ISupportValidation Members

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(Increment == 0, "Increment value should be different than zero.");
        }

        #endregion
    }
}
