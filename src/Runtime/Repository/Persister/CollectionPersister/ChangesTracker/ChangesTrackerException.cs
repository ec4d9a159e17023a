using System;

namespace OverStore.Runtime.Repository.Persister.CollectionPersister.ChangesTracker
{
    /// <summary>
    /// Derives from Exception, not PersisterException, so a catch for PersisterException misses it.
    /// Only a message and an inner exception are kept.
    /// </summary>
    public class ChangesTrackerException : Exception
    {
        

        /// <summary>
        /// Changes tracker exception
        /// </summary>
        public ChangesTrackerException()
        {


        }



        /// <summary>
        /// Changes tracker exception
        /// </summary>
        public ChangesTrackerException(string message) : base(message)
        {

        }



      



        /// <summary>
        /// Changes tracker exception
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Exception inner</param>
        public ChangesTrackerException(string message, Exception inner) : base(message, inner)
        {

        }

  
    }
}
