using OverStore.Runtime.Storage;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Storage
{
    /// <summary>
    /// Represents an interface for configuring a storage <see cref="ICommand"/>.
    /// </summary>
    public interface ICommandConfiguration
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ICommand"/>.
        /// </summary>
        /// <param name="context">The context which this command has been created for.</param>
        /// <returns>New instance of a <see cref="ICommand"/> which is prepared by existing configuration.</returns>
        ICommand CreateDataStorageCommand(IOverStoreContext context);
    }
}
