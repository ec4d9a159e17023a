/*
 * Exception type with the usual three constructors, each forwarding its arguments unchanged to
 * Exception.
 */
using System;

namespace OverStore.Runtime.Repository.TypeResolver
{
    public class TypeResolveException : Exception
    {
        public TypeResolveException()
        {
        }

        public TypeResolveException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Preserves the underlying cause as InnerException.
        /// </summary>
        public TypeResolveException(string message, Exception inner) 
            : base(message, inner)
        {
        }
    }
}
