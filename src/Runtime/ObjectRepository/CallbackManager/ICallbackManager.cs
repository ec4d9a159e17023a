/*
 * Runs the callbacks for an instance at a given persistence operation and returns a bool result.
 */
namespace OverStore.Runtime.ObjectRepository.CallbackManager
{
    public interface ICallbackManager<TInstance> : IRuntimeComponent
        where TInstance : class
    {
        bool Callback(TInstance instance, PersistenceOperation operation);
    }
}
