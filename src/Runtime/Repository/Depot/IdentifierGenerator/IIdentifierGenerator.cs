using OverStore.Runtime.OverStoreContext;

namespace OverStore.Runtime.Repository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Represents an interface for generating the new values of identifiers.
    /// </summary>
    /// <typeparam name="TInstance">The object type which identifier is being generated for.</typeparam>
    /// <typeparam name="TIdentifier">The type of identifier.</typeparam>
    public interface IIdentifierGenerator<TInstance, TIdentifier> where TInstance : class
    {
        /// <summary>
        /// Produce an instance of the new identifier.
        /// </summary>
        /// <param name="instance">The instance which identifier is being generated for.</param>
        /// <returns>Instance of a new generated identifier.</returns>
        TIdentifier NextIdentifier(TInstance instance);
    }
}
