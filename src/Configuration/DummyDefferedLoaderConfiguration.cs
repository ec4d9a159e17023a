using System;
using OverStore.Configuration.Repository.DefferedLoader;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.DefferedLoader;

namespace OverStore.Configuration
{
    /// <summary>
    /// DummyDefferedLoader configuration.
    /// </summary>
    /// <typeparam name="TInstance">Instance type.</typeparam>
    public sealed class DummyDefferedLoaderConfiguration<TInstance>:IDefferedLoaderConfiguration<TInstance>
        where TInstance:class
    {
        /// <summary>
        /// The constructor is private, so Value is the only instance; every TInstance gets one
        /// shared configuration.
        /// </summary>
        private DummyDefferedLoaderConfiguration()
        {}

        /// <summary>
        /// Singleton value.
        /// </summary>
        public static readonly IDefferedLoaderConfiguration<TInstance> Value = new DummyDefferedLoaderConfiguration<TInstance>();

        #region IDefferedLoaderConfiguration<TInstance> Members

        /// <summary>
        /// Create the DummyDefferedLoader.
        /// </summary>
        /// <param name="currentContext">Current context.</param>
        /// <returns>The DummyDefferedLoader.</returns>
        /// <exception cref="ArgumentNullException">currentContext is null reference.</exception>
        public IDefferedLoader<TInstance> CreateDefferedLoader(IOverStoreContext currentContext)
        {
            // The context is checked even though it is never used, so a null still fails here the
            // same way it would for loaders that do use it.
            if (currentContext == null)
                throw new ArgumentNullException("currentContext");
            // The loader is a shared instance and is not built per context.
            return DummyDefferedLoader<TInstance>.Value;
        }

        #endregion
    }
}
