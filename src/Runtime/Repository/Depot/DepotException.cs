using System;
using System.Linq;

namespace OverStore.Runtime.Repository.Depot
{
    /// <summary>
    /// Exception that is meant to wrap aggregate any exceptions caught
    /// while returning data from the Depot.
    /// </summary>
    public class DepotException : Exception
    {
        /// <summary>
        /// Gets the identifier or PrimaryKey object of the data object where the exception occurred.
        /// </summary>
        public object Identifier
        {
            get;
            // Assigned only by the constructors that take an identifier, so it stays null for the
            // parameterless and message-only forms. Callers cannot change it after construction.
            private set;
        }

        /// <summary>
        /// Gets the Instance of the data object where the exception occurred.
        /// </summary>
        public object Instance
        {
            get;
            // Like Identifier, this is assigned only by the constructors that take an instance and
            // is otherwise left null.
            private set;
        }
        /// <summary>
        /// Initializes a new instance of the DepotException class without any specific exception information.
        /// </summary>
        public DepotException() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DepotException class without any specific exception information.
        /// </summary>
        /// <param name="identifier">The identifier of the data object whose retrieval resulted in the exception.</param>
        /// <param name="instance">The instance of the data object whose retrieval resulted in the exception.</param>
        public DepotException(object identifier, object instance) : this()
        {
            // Chaining to this() leaves Message as the default text supplied by Exception. Neither
            // value is checked, so a null identifier or instance is stored as given.
            Identifier = identifier;
            Instance = instance;
        }

        /// <summary>
        /// Initializes a new instance of the DepotException class with a specified error message.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public DepotException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DepotException class with a specified error message.
        /// </summary>
        /// <param name="identifier">The identifier of the data object whose retrieval resulted in the exception.</param>
        /// <param name="instance">The instance of the data object whose retrieval resulted in the exception.</param>
        /// <param name="message">A message that describes the error.</param>
        public DepotException(object identifier, object instance, string message) : base(message)
        {
            // The message goes to the base class, and the identifier and instance are kept as they
            // are, including null.
            Identifier = identifier;
            Instance = instance;
        }

        /// <summary>
        /// Initializes a new instance of the DepotException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null Exception reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public DepotException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the DepotException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="identifier">The identifier of the data object whose retrieval resulted in the exception.</param>
        /// <param name="instance">The instance of the data object whose retrieval resulted in the exception.</param>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null Exception reference if no inner exception is specified.</param>
        public DepotException(object identifier, object instance, string message, Exception inner) : base(message, inner)
        {
            // The base class holds the inner exception as InnerException, apart from the record
            // values kept here.
            Identifier = identifier;
            Instance = instance;
        }
    }
}
