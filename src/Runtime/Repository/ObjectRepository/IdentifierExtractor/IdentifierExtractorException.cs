/*
 * Exception with only the three standard constructors (none, message, message plus inner
 * exception); it adds no data of its own.
 */
using System;

namespace OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor
{
    public class IdentifierExtractorException : Exception
    {
        public IdentifierExtractorException()
        {
        }

        public IdentifierExtractorException(string message) : base(message)
        {
        }

        public IdentifierExtractorException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
