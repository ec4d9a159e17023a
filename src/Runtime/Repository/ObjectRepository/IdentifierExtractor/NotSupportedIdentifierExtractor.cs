namespace OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor
{
    using System;
    using System.Linq;

    using OverStore.Exceptions;

    /// <summary>
    /// Represents an implementation of identifier extractor that do not support identifier extraction at all. 
    /// </summary>
    /// <typeparam name="TInstance">Type of instance to extaract identifier from.</typeparam>
    /// <typeparam name="TIdentifier">Type of extracted identifier.</typeparam>
    public sealed class NotSupportedIdentifierExtractor<TInstance, TIdentifier>
       :IIdentifierExtractor<TInstance, TIdentifier>
        
        where TInstance : class
    {
        #region IIdentifierExtractor<TInstance, TIdentifier> Members

        /// <summary>
        /// Implemented explicitly, so the method can only be called through the interface.
        /// </summary>
        IdentifierResult<TIdentifier> IIdentifierExtractor<TInstance, TIdentifier>.ExtractIdentifier(
            TInstance instance)
        {
            // Every call throws, whatever the instance, including null.
            throw new PersistenceOperationIsNotSupportedException();
        }

        #endregion
    }
}
