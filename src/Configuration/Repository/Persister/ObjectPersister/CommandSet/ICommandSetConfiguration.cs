using OverStore.Runtime.Repository.Persister.ObjectPersister;
using OverStore.Runtime.Repository.Persister.ObjectPersister.CommandSet;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet
{
    /// <summary>
    /// Represents an interface for configuring the command set.
    /// </summary>
    public interface ICommandSetConfiguration
    {
        /// <summary>
        /// Creates new instance of the <see cref="ICommandSet"/> which is prepared for services by the specified context.
        /// </summary>
        /// <param name="currentContext">The context for which the new instance of the command set should be created.</param>
        /// <returns>The new instance of the <see cref="ICommandSet"/>.</returns>
        ICommandSet CreateCommandSet(IOverStoreContext currentContext);
    }
}
