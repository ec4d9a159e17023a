/*
 * Groups the select, insert, update and delete commands as one runtime component.
 */
namespace OverStore.Runtime.ObjectRepository.CommandSet
{
    using OverStore.Runtime.Storage;

    public interface ICommandSet : IRuntimeComponent
    {
        ICommand SelectCommand { get; }

        ICommand InsertCommand { get; }

        ICommand UpdateCommand { get; }

        ICommand DeleteCommand { get; }
    }
}
