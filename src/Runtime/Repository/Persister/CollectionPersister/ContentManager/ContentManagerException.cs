using System;

namespace OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager
{
    /// <summary>
    /// Derives from Exception, not PersisterException, so a catch for PersisterException misses it.
    /// Only a message and an inner exception are kept.
    /// </summary>
    public class ContentManagerException : Exception
    {
        

        /// <summary>
        /// Content manager exception
        /// </summary>
        public ContentManagerException()
        {


        }



        /// <summary>
        /// Content manager exception
        /// </summary>
        public ContentManagerException(string message) : base(message)
        {

        }


     

        /// <summary>
        /// Content manager exception
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Exception inner</param>
        public ContentManagerException(string message, Exception inner) : base(message, inner)
        {

        }

    
    }
}
