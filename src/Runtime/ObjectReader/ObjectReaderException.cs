/*
 * Distinct exception type that adds no members to Exception; its constructors pass an optional
 * message and inner cause straight to the base.
 */
using System;

namespace OverStore.Runtime.ObjectReader
{
    public class ObjectReaderException : Exception
    {
        public ObjectReaderException()
        {
        }

        public ObjectReaderException(string message)
            : base(message)
        {
        }

        public ObjectReaderException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
