/*
 * Tracks per-instance change state: capturing new instances, deletion and dirty marks, accepting
 * changes, and reporting an InstanceState and whether the data changed. Attach registers an
 * instance together with its known storage and change status.
 */
namespace OverStore.Runtime.ObjectRepository.ChangesTracker
{
    public interface IChangesTracker<TInstance> : IRuntimeComponent
        where TInstance : class
    {
        void CaptureNewInstance(TInstance instance);

        void MarkAsDeleted(TInstance instance);

        void MarkAsDirty(TInstance instance);

        void AcceptChanges(TInstance instance);

        InstanceState GetInstanceState(TInstance instance);

        bool IsInstanceDataChanged(TInstance instance);

        void Attach(TInstance actualInstance, bool objectExistsInStorage, bool instanceDataAreChanged);

    }
}
