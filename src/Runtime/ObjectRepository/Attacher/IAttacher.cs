/*
 * Supplies attach information for an instance through the given InstanceAttachInfo object.
 */
namespace OverStore.Runtime.ObjectRepository.Attacher
{
    public interface IAttacher<TInstance, TIdentifier> : IRuntimeComponent
        where TInstance : class
    {
        void ProvideAttachInfo(TInstance instance, InstanceAttachInfo<TIdentifier> attachInfo);
    }
}
