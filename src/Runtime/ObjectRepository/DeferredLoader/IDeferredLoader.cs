/*
 * Tells whether an instance still waits for loading and, through LoadOrDelay, either runs the
 * given load action or delays it; IsEnabled reports whether it is active.
 */
namespace OverStore.Runtime.ObjectRepository.DeferredLoader
{
    public interface IDeferredLoader<TInstance> : IRuntimeComponent
        where TInstance : class
    {
        bool IsEnabled { get; }
        

        bool IsWaitForLoading(TInstance instance);

        bool LoadOrDelay(TInstance instance, System.Func<TInstance, bool> loadAction);
    }
}
