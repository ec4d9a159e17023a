/*
 * Declares the abstract contract for tracking the change state of each instance: capturing new
 * ones, marking them deleted or dirty, accepting changes and querying state, with all behavior
 * left to subclasses.
 */
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.ChangesTracker
{
    public abstract class ChangesTracker<TInstance> : IRuntimeComponent where TInstance : class
    {
        public abstract void CaptureNewInstance(TInstance instance);

        public abstract void MarkAsDeleted(TInstance instance);

        public abstract void MarkAsDirty(TInstance instance);

        public abstract void AcceptChanges(TInstance instance);

        public abstract InstanceState GetInstanceState(TInstance instance);

        public abstract bool IsInstanceDataChanged(TInstance instance);

        /// <summary>
        /// The two flags describe the attached instance: whether it already exists in storage and
        /// whether its data count as changed.
        /// </summary>
        public abstract void Attach(TInstance actualInstance,
            bool objectExistsInStorage, bool instanceDataAreChanged);
    }
}
