using System;

namespace OverStore.Runtime.Repository.Persister
{
    /// <summary>
    /// Persister exception
    /// </summary>
    public class PersisterException : Exception
    {

        /// <summary>
        /// Persisted instace where the exception occurs
        /// </summary>
        public object Instance { get; private set; }

        /// <summary>
        /// Persister exception
        /// </summary>
        /// <param name="instance">Persisted instace where the exception occurs</param>
        public PersisterException(object instance)
        {
            // Instance is assigned only in constructors, and the private setter keeps it fixed
            // afterwards. Constructors without an instance leave it null. This overload keeps the
            // default Exception message.
            this.Instance = instance;

        }

        /// <summary>
        /// Persister exception
        /// </summary>
        public PersisterException()
        {
            

        }



        /// <summary>
        /// Persister exception
        /// </summary>
        public PersisterException(string message) : base(message)
        {


        }


        /// <summary>
        /// Persister exception
        /// </summary>
        /// <param name="instance">Persisted instace where the exception occurs</param>
        /// <param name="message">Exception message</param>
        public PersisterException(object instance, string message) : base(message)
        {

            // The argument is stored as given, so passing null looks the same as using a
            // constructor without an instance.
            this.Instance = instance;

        }

        /// <summary>
        /// Persister exception
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Exception inner</param>
        public PersisterException(string message, Exception inner) : base(message, inner)
        {

        }

        /// <summary>
        /// Persister exception
        /// </summary>
        /// <param name="instance">Persisted instace where the exception occurs</param>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Exception inner</param>
        public PersisterException(object instance, string message, Exception inner) : base(message, inner)
        {

            // Keeps both the failing object and the cause in InnerException.
            this.Instance = instance;
        }





    }
}
