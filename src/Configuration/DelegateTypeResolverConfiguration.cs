/*
 * Wraps a caller-supplied delegate that maps an identifier and a data record to a
 * TypeResolveResult, and builds a DelegateTypeResolver from it; Validate reports a missing
 * delegate instead of throwing.
 */
using System;
using OverStore.Configuration.Repository.TypeResolver;
using OverStore.Configuration.Validation;
using OverStore.Exceptions;
using OverStore.Runtime.Repository.TypeResolver;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration
{
    /// <summary>
    /// Expose delegate-based type resolver configuration.
    /// </summary>
    public sealed class DelegateTypeResolverConfiguration<TIdentifier> : ITypeResolverConfiguration<TIdentifier>, ISupportValidation
    {
        #region ITypeResolverConfiguration<TInstance,TIdentifier> Members

        /// <summary>
        /// Gets or sets resolve type function delegate.
        /// </summary>
        public Func<TIdentifier, IRecord, TypeResolveResult> ResolveTypeFunc
        { get; set; }

        /// <summary>
        /// Creates type resolver
        /// </summary>
        public ITypeResolver<TIdentifier> CreateTypeResolver(Runtime.OverStoreContext.IOverStoreContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            // Without a delegate the resolver would have nothing to call, so creation fails with a
            // ConfigurationException that names this configuration.
            if (ResolveTypeFunc == null)
                throw new ConfigurationException("Resolve Type Function is missing.", this);
            
            // The current delegate is passed in, so reassigning ResolveTypeFunc later does not
            // change resolvers already created.
            return new DelegateTypeResolver<TIdentifier>(ResolveTypeFunc);
        }

        #endregion

        #region ISupportValidation Members

        /// <summary>
        /// Checks the same condition as CreateTypeResolver, so a configuration that passes here
        /// will not throw for a missing delegate there.
        /// </summary>
        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(ResolveTypeFunc == null, "Resolve Type delegate is missing.");
        }

        #endregion
    }
}
