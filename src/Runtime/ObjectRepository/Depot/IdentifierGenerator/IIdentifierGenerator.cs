/*
 * Produces the next identifier to assign to the given instance.
 */
namespace OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator
{
    public interface IIdentifierGenerator<TInstance, TIdentifier> : IRuntimeComponent
        where TInstance : class
    {
        TIdentifier NextIdentifier(TInstance instance);
    }
}
