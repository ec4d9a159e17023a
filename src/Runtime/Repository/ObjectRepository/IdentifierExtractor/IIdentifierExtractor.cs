/*
 * Contract that reads an identifier out of an instance and wraps it in
 * IdentifierResult<TIdentifier> instead of returning it directly.
 */
namespace OverStore.Runtime.Repository.ObjectRepository.IdentifierExtractor
{
    public interface IIdentifierExtractor<TInstance,TIdentifier> : IRuntimeComponent where TInstance: class
    {
        IdentifierResult<TIdentifier> ExtractIdentifier( TInstance instance );                           
    }
}
