using OverStore.Runtime.Repository.Depot.IdentifierGenerator;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.Depot.IdentifierGenerator
{
    /// <summary>
    /// Represents an interface for configuring an identifier generator.
    /// </summary>
    public interface IIdentifierGeneratorConfiguration<TInstance, TIdentifier> where TInstance : class
    {
        /// <summary>
        /// Creates an instance of this generator which is suitable for the specified context.
        /// </summary>
        /// <param name="context">The context which <see cref="IIdentifierGenerator{TInstance,TIdentifier}"/> is being resolved for.</param>
        /// <returns>New instance of a <see cref="IIdentifierGenerator{TInstance,TIdentifier}"/>.</returns>
        IIdentifierGenerator<TInstance, TIdentifier> CreateGenerator(IOverStoreContext context);
    }
}
