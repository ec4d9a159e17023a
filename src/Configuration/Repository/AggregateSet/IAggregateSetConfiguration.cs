using OverStore.Configuration.Storage;
using OverStore.Runtime.Repository.AggregateSet;
using OverStore.Runtime.Repository.DefferedLoader;
using OverStore.Runtime.Repository.Persister;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.AggregateSet
{
    /// <summary>
    /// Represents an interface for configuring the aggregate set.
    /// </summary>
    /// <typeparam name="TInstance">The type of handlering instance.</typeparam>
    public interface IAggregateSetConfiguration<TInstance> where TInstance : class
    {
        /// <summary>
        /// Creates new instance of an <see cref="IAggregateSet{TInstance}"/>.
        /// </summary>
        /// <param name="currentContext">The context for which the aggregate set should be created..</param>
        /// <returns>New instance of an <see cref="IAggregateSet{TInstance}"/>.</returns>
        IAggregateSet<TInstance> CreateAggregateSet(IOverStoreContext currentContext);
    }
}
