using OverStore.Runtime.Repository.Persister.ObjectPersister;
using OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.Persister.ObjectPersister.ChangesTracker
{
    /// <summary>
    /// Represents an interface for configuring the changes tracker
    /// </summary>
    /// <typeparam name="TInstance">The type of instance which is handled by this tracker.</typeparam>
    public interface IChangesTrackerConfiguration<TInstance> where TInstance : class
    {
        /// <summary>
        /// Creates new instance of the <see cref="IChangesTracker{TInstance}"/> for the specified context.
        /// </summary>
        /// <param name="currentContext">The context for which a new changes tracker should be created.</param>
        /// <returns>A new instance of the <see cref="IChangesTracker{TInstance}"/>.</returns>
        IChangesTracker<TInstance> CreateChangesTracker(IOverStoreContext currentContext);
    }
}
