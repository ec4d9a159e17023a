/*
 * Points in an instance's persistence lifecycle that callbacks receive; most come in pairs marking
 * the start and end of one step, such as Saving and Saved.
 */
namespace OverStore.Runtime.ObjectRepository.CallbackManager
{
    public enum PersistenceOperation
    {
        Loading,
        Loaded,
        Saving,
        Saved,
        Persisting,
        Persisted,
        MarkingAsDeleted,
        Adding,
        Inserting,
        Inserted,
        Updating,
        Updated,
        Deleting,
        Deleted,
        Attaching,
        NotModified
    }
}
