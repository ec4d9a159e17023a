using System;

namespace OverStore.Runtime.PersistenceServiceProvider
{
    /// <summary>
    /// Provided some extension methods to the <see cref="IPersistenceServiceProvider"/> to simplify the 
    /// Get<see cref="IRegistry.GetInstance{TInstance,TIdentifier}"/> and the <see cref="IRegistry.GetIdentifier{TEntity,TIdentifier}"/>
    /// </summary>
    public static class PersistenceServiceProviderExtensions
    {
        /// <summary>
        /// Gets the identifier or null if the object is null.
        /// </summary>
        /// <typeparam name="TEntity">The type of the entity.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="registry">The registry.</param>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// The identifier for the specified entity.
        /// </returns>
        public static object GetIdentifierOrNull<TEntity, TIdentifier>(this IRegistry registry, TEntity entity) where TEntity : class
        {
            // The exception names the parameter "provider" even though the parameter is called
            // registry.
            if (ReferenceEquals(registry, null))
                throw new ArgumentNullException("provider");

            // A null entity yields null without reaching the registry. Otherwise the identifier is
            // boxed, so a value-type TIdentifier comes back as an object.
            return ReferenceEquals(entity, null) ? null : (object)registry.GetIdentifier<TEntity, TIdentifier>(entity);
        }

        /// <summary>
        /// Gets the instance object for the specified id or null if the id is null.
        /// </summary>
        /// <typeparam name="TInstance">The type of the entity.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="registry">The registry.</param>
        /// <param name="id">The identifier of the entity.</param>
        /// <returns>
        /// The entity with specified identifier. If identifier is null returns null. 
        /// If identifier is not null and there is no entity for that id returns null.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">if <paramref name="registry"/> is null.</exception>
        public static TInstance GetInstance<TInstance, TIdentifier>(this IRegistry registry, TIdentifier? id)
            where TInstance : class
            where TIdentifier : struct
        {
            // As in GetIdentifierOrNull, the reported parameter name is "provider".
            if (registry == null)
                throw new ArgumentNullException("provider");

            // A missing id short-circuits to null, so the registry is only asked about real
            // identifier values.
            if (!id.HasValue)
                return null;

            // The registry is queried with the unwrapped value. Per the summary, an id with no
            // entity also yields null.
            return registry.GetInstanceOrDefault<TInstance, TIdentifier>(id.Value);
        }
    }
}
