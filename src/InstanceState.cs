/*
 * States an instance can have during change tracking, including a separate state for an instance
 * that was added and then deleted.
 */
namespace OverStore
{
    public enum InstanceState
    {
        Foreign,
        Added,
        Existing,
        MarkedAsDeleted,
        AddedThenDeleted
    }
}
