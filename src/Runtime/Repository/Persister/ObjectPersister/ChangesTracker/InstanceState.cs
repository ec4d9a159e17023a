namespace OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker
{
    /// <summary>
    /// Describes the states instances exist in.
    /// </summary>
    public enum InstanceState
    {
        /// <summary>
        /// This instance is new for the repository.
        /// </summary>
        New,
        
        /// <summary>
        /// This instance exists in a repository.
        /// </summary>
        Existing,
        
        /// <summary>
        /// This instance is marked as deleted and will be deleted the next time SaveChanges is called.
        /// </summary>
        MarkedAsDeleted,

        /// <summary>
        /// The instance was not registered in the tracker.
        /// </summary>
        Transient
    }
}
