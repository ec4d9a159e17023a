using System;

namespace OverStore.Exceptions.Configuration
{
    /// <summary>
    /// Configuration error raised by a component of type TComponent about itself.
    /// </summary>
    public class ConfigurationException<TComponent> : ConfigurationException
    {
        public ConfigurationException(TComponent component, string message)
            : base(message, component, false)
        {
        }

        public ConfigurationException(TComponent component, string message, Exception innerException)
            : base(message, innerException, component, false)
        {
        }
    }
}
