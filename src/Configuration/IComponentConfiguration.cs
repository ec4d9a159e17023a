/*
 * Contract for a configuration object that builds one runtime component from a given context.
 */
namespace OverStore.Configuration
{
    using OverStore.Runtime;
    using OverStore.Runtime.OverStoreContext;

    public interface IComponentConfiguration<out TComponent> where TComponent : IRuntimeComponent
    {
        TComponent CreateComponent(IOverStoreContext context);
    }
}
