using System;

namespace OverStore.Exceptions
{
    /// <summary>
    /// <para>
    /// Defines the base class for all exceptions that arise during the reading, writing,
    /// or parsing of a OverStore configuration file.
    /// </para>
    /// </summary>
    public class ConfigurationException : Exception
    {
        /// <summary>
        /// Gets the configuration component that is the source of the exception.
        /// </summary>
        public object ConfigurationComponent { get; private set; }


        /// <summary>
        /// Initializes a new instance of the ConfiguationException class with default properties.
        /// </summary>
        public ConfigurationException() : base() { }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class with the specified source reference.
        /// </summary>
        /// <param name="configurationComponent">The configuration component that is the source of the exception.</param>
        /// <param name="dummy">This is a dummy parameter with no meaning, only used so the object type constructor does not break other constructors.</param>
        public ConfigurationException(object configurationComponent, bool dummy)
        {
            // There is no base call with a message, so Message is the default text supplied by
            // Exception. The dummy flag gives this overload a signature distinct from
            // ConfigurationException(string). Without it, a component that is a string would bind
            // to the message constructor instead. The flag's value is never read.
            this.ConfigurationComponent = configurationComponent;
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ConfigurationException(string message) : base(message) { }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class with a specified error message and a reference to the configuration section or element that is the source of the exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="configurationComponent">The configuration component that is the source of the exception.</param>
        /// <param name="dummy">This is a dummy parameter with no meaning, only used so the object type constructor does not break other constructors.</param>
        public ConfigurationException(string message, object configurationComponent, bool dummy)
            : base(message)
        {
            // The dummy flag keeps this overload apart from ConfigurationException(string,
            // Exception). Without it, a null or Exception second argument would bind to the more
            // specific inner-exception constructor. True and false behave the same.
            this.ConfigurationComponent = configurationComponent;
        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {

        }


        /// <summary>
        /// Initializes a new instance of the ConfigurationException class with the specified error message, a configuration exception and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        /// <param name="configurationComponent">The configuration component that is the source of the exception.</param>
        /// <param name="dummy">This is a dummy parameter with no meaning, only used so the object type constructor does not break other constructors.</param>
        public ConfigurationException(string message, Exception innerException, object configurationComponent, bool dummy)
            : base(message, innerException)
        {
            // Both values are kept: the inner exception as InnerException on the base class and
            // the component here, which may be null.
            this.ConfigurationComponent = configurationComponent;
        }

    }
}
