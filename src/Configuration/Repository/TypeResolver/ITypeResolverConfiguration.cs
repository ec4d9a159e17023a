using OverStore.Runtime.Repository.TypeResolver;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.TypeResolver
{
    /// <summary>
    /// Represents and interface for configuring the type resolver.
    /// </summary>
    /// <typeparam name="TIdentifier">The type of identifiers of instances that should be handled by this resolver.</typeparam>
    public interface ITypeResolverConfiguration<TIdentifier>
    {
        /// <summary>
        /// Creates the new instance of a <see cref="ITypeResolver{TIdentifier}"/>.
        /// </summary>
        /// <param name="context">The context for which the type resolver should be created.</param>
        ITypeResolver<TIdentifier> CreateTypeResolver(IOverStoreContext context);
    }
}
