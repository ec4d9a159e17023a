/*
 * An identifier extractor that calls a supplied function and wraps any exception from it in an
 * IdentifierExtractorException, keeping the original as the inner exception.
 */
using System;

namespace OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor
{
    public sealed class DelegateIdentifierExtractor<TInstance, TIdentifier> : IIdentifierExtractor<TInstance, TIdentifier>
        where TInstance: class
    {
        private readonly Func<TInstance, IdentifierResult<TIdentifier>> _GetIdentifierFunc;

        public DelegateIdentifierExtractor(Func<TInstance, IdentifierResult<TIdentifier>> getIdentifierFunc)
        {
            if (getIdentifierFunc == null)
                throw new ArgumentNullException("getIdentifierFunc");

            _GetIdentifierFunc = getIdentifierFunc;
        }

        #region IIdentifierExtractor<TInstance,TIdentifier> Members

        /// <summary>
        /// Implemented explicitly, so it can be called only through the interface.
        /// </summary>
        IdentifierResult<TIdentifier> IIdentifierExtractor<TInstance, TIdentifier>.ExtractIdentifier(TInstance instance)
        {
            // Debug.Assert runs only in debug builds. In other builds a null instance reaches the
            // function unchecked.
            System.Diagnostics.Debug.Assert(instance != null, "Determine identifier for null instance.");

            try
            {
                return _GetIdentifierFunc(instance);
            }
            catch (Exception ex)
            {
                // Every exception type is wrapped, so callers catch one exception type whatever
                // the function throws.
                throw new IdentifierExtractorException("The error occured during obtaining identifier.", ex);
            }
        }

        #endregion
    }
}
