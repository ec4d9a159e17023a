/*
 * Exception type with the standard empty, message, and message-plus-inner constructors, each
 * passing straight to Exception.
 */
using System;

namespace OverStore.Runtime.IdentifierProvider
{
    public class IdentifierProviderException : Exception
    {
        public IdentifierProviderException()
        {
        }

        public IdentifierProviderException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception is kept as InnerException.
        /// </summary>
        public IdentifierProviderException(string message, Exception inner) 
            : base(message, inner)
        {
        }
    }
}
