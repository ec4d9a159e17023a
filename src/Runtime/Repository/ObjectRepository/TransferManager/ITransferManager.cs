/*
 * Contract that transfers data between an instance being attached and the actual instance, guided
 * by AttachOptions.
 */
namespace OverStore.Runtime.Repository.ObjectRepository.TransferManager
{
    public interface ITransferManager<TInstance> : IRuntimeComponent where TInstance : class
    {
        void TransferData(TInstance instanceBeingAttached, TInstance actualInstance, AttachOptions options);
    }
}
