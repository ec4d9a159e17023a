namespace OverStore.Runtime
{
    /// <summary>
    /// Marks a type as a runtime component that a configuration can create.
    /// </summary>
    public interface IRuntimeComponent
    {
    }
}
