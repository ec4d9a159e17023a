namespace OverStore.Runtime.Storage
{
    /// <summary>
    /// Marks a command that a data storage can run; each storage accepts its own kind.
    /// </summary>
    public interface ICommand : IRuntimeComponent
    {
    }
}
