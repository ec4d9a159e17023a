using OverStore.Runtime.Storage;
using OverStore.Runtime.Logger;

namespace OverStore.Configuration.Storage
{
    /// <summary>
    /// Represents an interface for configuring a <see cref="IDataStorage"/>.
    /// </summary>
    public interface IDataStorageConfiguration
    {
        /// <summary>
        /// Create a new instance of the <see cref="IDataStorage"/>.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger"/> instance.</param>
        /// <returns>New instance of the <see cref="IDataStorage"/>.</returns>
        IDataStorage CreateDataStorage(ILogger logger);
    }
}
