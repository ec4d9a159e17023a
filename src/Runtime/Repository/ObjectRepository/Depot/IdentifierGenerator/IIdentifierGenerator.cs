/*
 * Contract for producing the next TIdentifier value for a given class instance.
 */
namespace OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator
{   
    public interface IIdentifierGenerator<TInstance, TIdentifier> : IRuntimeComponent where TInstance: class
    {
        TIdentifier NextIdentifier( TInstance instance );        
    }
}
