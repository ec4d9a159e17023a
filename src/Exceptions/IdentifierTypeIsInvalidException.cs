using System;
using System.Globalization;

namespace OverStore.Exceptions
{
    /// <summary>
    /// The exception thrown when the type of an identifier is different from
    /// the one expected for the registered object.
    /// </summary>
    public class IdentifierTypeIsInvalidException : ArgumentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdentifierTypeIsInvalidException"/> class.
        /// </summary>
        /// <param name="objectType">The type of the object registered.</param>
        /// <param name="identifierType">The type of the identifier provided for <paramref name="objectType"/>.</param>
        public IdentifierTypeIsInvalidException(Type objectType, Type identifierType)
            : base(string.Format(CultureInfo.InvariantCulture, "Object of type {0} has identifier with type different from {1}.", objectType, identifierType))
        {
            // The message is formatted by the base constructor before these checks run, so a null
            // type appears as empty text in the format and is rejected only afterwards.
            if (objectType == null)
                throw new ArgumentNullException("objectType");

            if (identifierType == null)
                throw new ArgumentNullException("identifierType");

            // Both properties are set once here and never change afterwards, so a handler can read
            // them without checking for null.
            ObjectType = objectType;
            IdentifierType = identifierType;
        }

        /// <summary>
        /// Gets the type of the object registered.
        /// </summary>
        public Type ObjectType { get; private set; }

        /// <summary>
        /// Gets the type of the identifier provided for <see cref="ObjectType"/>.
        /// </summary>
        public Type IdentifierType { get; private set; }
    }
}
