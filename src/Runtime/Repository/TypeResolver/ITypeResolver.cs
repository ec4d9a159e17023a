/*
 * Contract that resolves a type from an identifier together with record data, yielding a
 * TypeResolveResult.
 */
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.TypeResolver
{
    public interface ITypeResolver<TIdentifier> : IRuntimeComponent
    {
        TypeResolveResult ResolveType( TIdentifier identifier, IRecord objectData );
    }
}
