namespace OverStore.Runtime.Logger
{
    using System;

    /// <summary>
    /// Logger that discards every message.
    /// </summary>
    public sealed class DummyLogger : ILogger
    {
        public void Log(object caller, string category, string message, params object[] arguments)
        {
        }

        /// <summary>
        /// The builder is never called, so the message is never computed.
        /// </summary>
        public void Log(object caller, string category, Func<string> messageBuilder)
        {
        }
    }
}
