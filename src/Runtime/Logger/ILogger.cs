/*
 * Logging contract with an eager overload taking a format and arguments, and a lazy one taking a
 * function that builds the message.
 */
namespace OverStore.Runtime.Logger
{
    using System;

    public interface ILogger : IRuntimeComponent
    {
        void Log(object caller, string category, string message, params object[] arguments);

        void Log(object caller, string category, Func<string> messageBuilder);
    }
}
