/*
 * Extension methods let any reference-type object build a ConfigurationException bound to itself,
 * with a message and optionally an inner exception, for the caller to throw. The Debug.Assert
 * checks run only in debug builds, so in release builds null or empty arguments reach the
 * exception constructor unchecked.
 */
using System;
using System.Diagnostics;

namespace OverStore.Exceptions.Configuration
{
    public static class ConfigurationExceptionExtension
    {
        public static ConfigurationException<TComponent> ConfigurationException<TComponent>(this TComponent component, string message) where TComponent : class
        {
            Debug.Assert(!ReferenceEquals(component, null), "Component is null.");
            Debug.Assert(!String.IsNullOrEmpty(message), "Message is null or empty string.");

            return new ConfigurationException<TComponent>(component, message);
        }
        public static ConfigurationException<TComponent> ConfigurationException<TComponent>(this TComponent component, string message, Exception innerException) where TComponent : class
        {
            Debug.Assert(!ReferenceEquals(component, null), "Component is null.");
            Debug.Assert(!String.IsNullOrEmpty(message), "Message is null or empty string.");
            Debug.Assert(!ReferenceEquals(innerException, null), "Inner exception is null.");

            return new ConfigurationException<TComponent>(component, message, innerException);
        }
    }
}
