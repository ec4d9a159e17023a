using System;
using System.Text.RegularExpressions;

namespace OverStore.Runtime.ObjectRepository.ErrorTransformer
{
    /// <summary>
    /// Replaces an error whose message matches the pattern with an exception of the given type and
    /// message, keeping the original error as its inner exception.
    /// </summary>
    public sealed class MatchCase
    {
        private readonly Type _ExceptionType;
        private readonly string _Pattern;
        private readonly MessageMatchType _MatchType;
        private readonly string _ResultingMessage;

        /// <summary>
        /// The exception type needs a constructor taking a message and an inner exception.
        /// </summary>
        public MatchCase(Type exceptionType, string pattern, MessageMatchType matchType, string resultingMessage)
        {
            if (exceptionType == null)
                throw new ArgumentNullException("exceptionType");
            if (!typeof(Exception).IsAssignableFrom(exceptionType))
                throw new ArgumentException("Exception type does not derive from Exception.", "exceptionType");
            if (pattern == null)
                throw new ArgumentNullException("pattern");

            _ExceptionType = exceptionType;
            _Pattern = pattern;
            _MatchType = matchType;
            _ResultingMessage = resultingMessage;
        }

        /// <summary>
        /// Throws the replacement when the error's message matches; otherwise does nothing.
        /// </summary>
        public void Process(Exception error)
        {
            if (error == null)
                throw new ArgumentNullException("error");
            if (IsMatch(error.Message ?? string.Empty))
                throw (Exception)Activator.CreateInstance(_ExceptionType, _ResultingMessage, error);
        }

        private bool IsMatch(string message)
        {
            switch (_MatchType)
            {
                case MessageMatchType.MessageContainsPattern:
                    return message.Contains(_Pattern);
                case MessageMatchType.PatternEqualsMessage:
                    return message == _Pattern;
                case MessageMatchType.MessageMatchRegexPattern:
                    return Regex.IsMatch(message, _Pattern);
                default:
                    throw new NotSupportedException("Unknown MessageMatchType.");
            }
        }
    }
}
