/*
 * Declares an abstract source of identifiers, where each request receives the instance being
 * identified.
 */
namespace OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator
{
    public abstract class IdentifierGenerator<TInstance, TIdentifier> : IRuntimeComponent
        where TInstance : class
    {
        public abstract TIdentifier NextIdentifier(TInstance instance);
    }
}
