using OverStore.Configuration.Logger;
using OverStore.Runtime.Logger;

namespace OverStore.Configuration
{
    /// <summary>
    /// Exposes configuration of dummy logger.
    /// </summary>
    public sealed class DummyLoggerConfiguration : ILoggerConfiguration
    {
        /// <summary>
        /// Hides default constructor.
        /// </summary>
        private DummyLoggerConfiguration()
        {
        }

        #region ILoggerConfiguration Members

        /// <summary>
        /// Creates instance of DummyLogger.
        /// </summary>
        public ILogger CreateLogger()
        {
            // Every call returns the same shared logger instance.
            return DummyLogger.Value;
        }

        #endregion

        /// <summary>
        /// Exposes singleton instance of DummyLoggerConfiguration.
        /// </summary>
        public static readonly ILoggerConfiguration Value = new DummyLoggerConfiguration();
    }
}
