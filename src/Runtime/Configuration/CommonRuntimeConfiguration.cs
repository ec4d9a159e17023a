namespace OverStore.Runtime.Configuration
{
    using OverStore.Configuration;
    using Logger;

    /// <summary>
    /// Settings shared by the whole runtime.
    /// </summary>
    public abstract class CommonRuntimeConfiguration
    {
        /// <summary>
        /// Logger configuration; null means no logging.
        /// </summary>
        public IComponentConfiguration<ILogger> Logger { get; set; }
    }
}
