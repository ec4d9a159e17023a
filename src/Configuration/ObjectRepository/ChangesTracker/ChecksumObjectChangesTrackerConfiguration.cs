using System;

using OverStore.Runtime.ObjectRepository.ChangesTracker;
using OverStore.Runtime.OverStoreContext;
using OverStore.Exceptions.Configuration;
using OverStore.Configuration.Validation;

namespace OverStore.Configuration.ObjectRepository.ChangesTracker
{
    /// <summary>
    /// Defines the configuration necessary to create a <see cref="ChecksumChangesTracker{TInstance,TIdentifier}" />.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance.</typeparam>
    /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
    public sealed class ChecksumObjectChangesTrackerConfiguration<TInstance, TIdentifier>
        : IComponentConfiguration<IChangesTracker<TInstance>>, ISupportValidation
        where TInstance : class
    {
        /// <summary>
        /// Gets or sets the names of the properties whose values make the checksum.
        /// </summary>
        public string[] Columns { get; set; }

        public IChangesTracker<TInstance> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (Columns == null)
                throw this.ConfigurationException("Columns are missing.");

            return new ChecksumChangesTracker<TInstance, TIdentifier>(context.PersistenceServiceProvider, Columns);
        }

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(Columns == null, "Columns are missing.");
        }
    }
}
