using OverStore.Runtime.Storage;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Runtime.Repository.Persister.ObjectPersister.CommandSet
{
    /// <summary>
    /// Represents an interface for retrieving commands for the specified instance.
    /// </summary>
    public interface ICommandSet
    {
        /// <summary>
        /// Gets the command for selecting the data of an instance.
        /// </summary>
        ICommand SelectCommand { get; }

        /// <summary>
        /// Gets the command for insertion an instance into the storage.
        /// </summary>
        ICommand InsertCommand { get; }

        /// <summary>
        /// Gets the command for updating an instance in the storage.
        /// </summary>
        ICommand UpdateCommand { get; }

        /// <summary>
        /// Gets the command for deleting the instance from the storage.
        /// </summary>
        ICommand DeleteCommand { get; }
    }
}
