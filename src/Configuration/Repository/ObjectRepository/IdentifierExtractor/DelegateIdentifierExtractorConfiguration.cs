/*
 * Wraps one function that maps an instance to an IdentifierResult and hands it to a new
 * DelegateIdentifierExtractor when the component is created. Validate reports a missing function
 * as an error without throwing. CreateComponent throws a configuration exception in the same case,
 * so running validation first surfaces the problem before creation.
 */
using System;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor;

namespace OverStore.Configuration.Repository.ObjectRepository.IdentifierExtractor
{
    public sealed class DelegateIdentifierExtractorConfiguration<TInstance, TIdentifier> : IComponentConfiguration<IIdentifierExtractor<TInstance, TIdentifier>>, ISupportValidation where TInstance : class
    {
        private Func<TInstance, IdentifierResult<TIdentifier>> _GetIdentifierFunc;
        public Func<TInstance, IdentifierResult<TIdentifier>> GetIdentifierFunc
        {
            get { return _GetIdentifierFunc; }
            set { _GetIdentifierFunc = value; }
        }

        #region IComponentConfiguration<IIdentifierExtractor<TInstance,TIdentifier>> Members

        /// <summary>
        /// The context is checked before the function, so a null context raises
        /// ArgumentNullException even when the function is also unset.
        /// </summary>
        IIdentifierExtractor<TInstance, TIdentifier> IComponentConfiguration<IIdentifierExtractor<TInstance, TIdentifier>>.CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (GetIdentifierFunc == null)
                throw this.ConfigurationException("Get Identifier Function is missing.");

            return new DelegateIdentifierExtractor<TInstance, TIdentifier>(GetIdentifierFunc);
        }

        #endregion

        #region ISupportValidation Members

        /// <summary>
        /// Returns a result whose only possible error is the unset function; a configuration with
        /// the function set yields no errors.
        /// </summary>
        public ValidationResult Validate()
        {
            return new ValidationResult(this)
                .AddError(GetIdentifierFunc == null, "Get Identifier function is missing.");
        }

        #endregion
    }
}
