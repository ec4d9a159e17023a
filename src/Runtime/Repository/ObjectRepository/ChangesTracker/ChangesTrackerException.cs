/*
 * Exception for the changes tracker, offering the usual constructors: empty, message only, or
 * message with a wrapped inner exception.
 */
using System;

namespace OverStore.Runtime.Repository.ObjectRepository.ChangesTracker
{
    public class ChangesTrackerException : Exception
    {
        public ChangesTrackerException()
        {
        }

        public ChangesTrackerException(string message) : base(message)
        {
        }

        public ChangesTrackerException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
