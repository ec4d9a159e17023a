/*
 * Adds a GetInstance overload that takes a nullable struct identifier and forwards only a present
 * value to the provider.
 */
using System;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration
{
    public static class PersistenceServiceProviderExtension
    {
        public static TInstance GetInstance<TInstance, TIdentifier>(this IPersistenceServiceProvider provider, TIdentifier? id)
            where TInstance : class
            where TIdentifier : struct
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            // An empty id returns null and never calls the provider.
            return !id.HasValue ? null
                : provider.GetInstance<TInstance, TIdentifier>(id.Value);
        }
    }
}
