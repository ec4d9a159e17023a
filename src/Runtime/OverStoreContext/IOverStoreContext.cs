/*
 * Gives callers one read-only handle to the shared runtime services; every property has only a
 * getter, so the implementing class decides how each service is supplied.
 */
namespace OverStore.Runtime.OverStoreContext
{
    using OverStore.Runtime.Logger;
    using OverStore.Runtime.PersistenceServiceProvider;
    using OverStore.Runtime.Storage;
    using OverStore.Scoping.Manager;

    public interface IOverStoreContext
    {
        IPersistenceSession CurrentSession { get; }

        IPersistenceServiceProvider PersistenceServiceProvider { get; }

        IDataStorage DataStorage { get; }

        ILogger Logger { get; }

        OperationScopeManager ScopeManager { get; }
    }
}
