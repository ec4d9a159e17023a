/*
 * Wraps another provider so that asking for an instance's identifier first accepts that instance's
 * changes through the same base provider.
 */
namespace OverStore.Runtime.PersistenceServiceProvider
{
    public sealed class AcceptingChangesPersistenceServiceProvider : CustomPersistenceServiceProvider
    {
        public AcceptingChangesPersistenceServiceProvider(IPersistenceServiceProvider baseProvider)
            : base(baseProvider)
        {
        }

        public override TIdentifier GetIdentifier<TInstance, TIdentifier>(TInstance instance)
        {
            // The order matters: AcceptChanges runs before the identifier is fetched and returned.
            BaseProvider.AcceptChanges(instance);

            return BaseProvider.GetIdentifier<TInstance, TIdentifier>(instance);
        }
    }
}
