/*
 * Holds the delegate that fills in attach info and, given a context, builds a DelegateAttacher
 * that calls it together with the context's persistence service provider.
 */
using System;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.ObjectRepository.Attacher;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.ObjectRepository.Attacher
{
    /// <summary>
    /// Builds a <see cref="DelegateAttacher{TInstance,TIdentifier}"/> bound to the context's
    /// persistence service provider.
    /// </summary>
    public sealed class DelegateAttacherConfiguration<TInstance, TIdentifier> : IComponentConfiguration<IAttacher<TInstance, TIdentifier>>, ISupportValidation
        where TInstance : class
    {
        /// <summary>
        /// Called with the instance and the provider, it writes identifier and status into the
        /// given attach info.
        /// </summary>
        public Action<TInstance, IPersistenceServiceProvider, InstanceAttachInfo<TIdentifier>> ProvideAttachInfo { get; set; }

        public IAttacher<TInstance, TIdentifier> CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // Repeats the Validate check, so an unvalidated configuration still fails here with a
            // configuration exception instead of building a broken attacher.
            if (ProvideAttachInfo == null)
                throw this.ConfigurationException("Provide attach info delegate is missing.");

            return new DelegateAttacher<TInstance, TIdentifier>(context.PersistenceServiceProvider, ProvideAttachInfo);
        }

        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(ProvideAttachInfo == null, "Provide attach info delegate is missing.");
        }
    }
}
