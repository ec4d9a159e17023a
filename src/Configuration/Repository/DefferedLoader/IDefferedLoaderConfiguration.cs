using OverStore.Runtime.Repository.DefferedLoader;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.Repository.DefferedLoader
{
    /// <summary>
    /// Represents an interface for configuring a deffered loader.
    /// </summary>
    public interface IDefferedLoaderConfiguration<TInstance> where TInstance : class
    {
        /// <summary>
        /// Creates new instance of a <see cref="IDefferedLoader{TInstance}"/>.
        /// </summary>
        /// <param name="currentContext">The context for which the new deffered loader should be created.</param>
        /// <returns>New instance of a <see cref="IDefferedLoader{TInstance}"/>.</returns>
        IDefferedLoader<TInstance> CreateDefferedLoader(IOverStoreContext currentContext);
    }
}
