namespace OverStore.Runtime.Logger
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Logger that writes messages to the attached debug listeners, tagged with their category.
    /// </summary>
    public sealed class DebugLogger : ILogger
    {
        /// <summary>
        /// The message is used as a composite format string, so braces in it must match the
        /// arguments.
        /// </summary>
        public void Log(object caller, string category, string message, params object[] arguments)
        {
            Debug.WriteLine(string.Format(message, arguments), category);
        }

        public void Log(object caller, string category, Func<string> messageBuilder)
        {
            if (messageBuilder == null) throw new ArgumentNullException("messageBuilder");
            Debug.WriteLine(messageBuilder(), category);
        }
    }
}
