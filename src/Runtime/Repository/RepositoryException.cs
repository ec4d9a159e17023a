/*
 * Exception type offering empty, message, and message-plus-inner constructors that defer to
 * Exception.
 */
using System;

namespace OverStore.Runtime.Repository
{
    public class RepositoryException : Exception
    {
        public RepositoryException()
        {
        }

        public RepositoryException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a lower-level failure as InnerException.
        /// </summary>
        public RepositoryException(string message, Exception inner) 
            : base(message, inner)
        {
        }
    }
}
