using System;
using System.Text;

namespace OverStore.Runtime {
    /// <summary>
    /// An exception that is thrown when OverStore fails to complete a string of steps
    /// leaded to some persisting operation, e.g. for eager loading related objects.
    /// </summary>
    public class PersistingRuntimeException : Exception {
        /// <summary>
        /// Constructs a new exception and sets no message or
        /// an inner exception details for this exception.
        /// </summary>
        public PersistingRuntimeException() { }

        /// <summary>
        /// Constructs a new exception with the specified message.
        /// </summary>
        public PersistingRuntimeException(string message)
            : base(message) {
        }

        /// <summary>
        /// Constructs a new exception and sets an inner exception
        /// that led to this exception.
        /// </summary>
        /// <remarks>
        /// Inner exceptions messages are collected and are displayed
        /// when the message caused by this constructor is presented.
        /// </remarks>
        public PersistingRuntimeException(string message, Exception innerException)
            : base(CollectExceptionMessages(message, innerException), innerException) {}

        /// <summary>
        /// Constructs a new exception with exactly the specified message
        /// and sets an inner exception that led to this exception.
        /// </summary>
        public PersistingRuntimeException(string message, Exception innerException, bool dummyUseExactMessage)
            : base(message, innerException) {
        }

        /// <summary>
        /// The chain is walked from the outermost exception inward, one message per line, until
        /// InnerException is null.
        /// </summary>
        private static string CollectExceptionMessages(Exception innerException) {
            // A null innerException gives an empty string.
            StringBuilder sb = new StringBuilder();
            // Each nested exception adds one line. For example, A wrapping B gives "A", a new
            // line, then "B", a new line.
            for(Exception e = innerException; e != null; e = e.InnerException) {
                // AppendLine adds Environment.NewLine after each message, so the result ends with
                // a new line.
                sb.AppendLine(e.Message);
            }
            // A message that contains line breaks of its own spans several lines in the result.
            return sb.ToString();
        }

        /// <summary>
        /// The message comes first, followed by the whole inner chain. The inner message therefore
        /// appears both here and in InnerException.Message.
        /// </summary>
        private static string CollectExceptionMessages(string message, Exception innerException) {
            // With message "Save failed" and an inner "Timeout", the text becomes "Save failed", a
            // new line, "Timeout", a new line. A null message contributes an empty first line.
            return message + Environment.NewLine + CollectExceptionMessages(innerException);
        }
    }
}
