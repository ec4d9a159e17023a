/*
 * Logger that writes to standard output and ignores the caller and category arguments.
 */
namespace OverStore.Runtime.Logger
{
    using System;

    public sealed class ConsoleLogger : ILogger
    {
        public void Log(object caller, string category, string message, params object[] arguments)
        {
            // The message is used as a composite format string even when no arguments are given,
            // so literal braces in it must be doubled.
            Console.WriteLine(message, arguments);
        }

        public void Log(object caller, string category, Func<string> messageBuilder)
        {
            if (messageBuilder == null) throw new ArgumentNullException("messageBuilder");
            Console.WriteLine(messageBuilder());
        }

        /// <summary>
        /// Shared instance; the class holds no state, so one is enough.
        /// </summary>
        public static readonly ILogger Value = new ConsoleLogger();
    }
}
