using System;
using System.Linq;
using System.Collections.Generic;
using OverStore.Runtime.ObjectRepository;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.PersistenceServiceProvider
{
    /// <summary>
    /// The configuration used to create the <see cref="DefaultPersistenceServiceProvider"/>.
    /// </summary>
    public sealed class DefaultPersistenceServiceProviderConfiguration : IPersistenceServiceProviderConfiguration
    {
        /// <summary>
        /// Creates the persistence service provider, assigns it to the context and initializes it with the repositories.
        /// </summary>
        /// <param name="context">The context to set up.</param>
        /// <param name="repositories">The repository configurations.</param>
        public void SetupContext(OverStoreContextImplementation context, IEnumerable<IComponentConfiguration<IRepositoryBase>> repositories)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (repositories == null)
                throw new ArgumentNullException("repositories");

            // The provider is created from the context's scope manager and assigned to the context
            // before the repositories are built, because repository creation may read
            // context.PersistenceServiceProvider.
            var persistenceServiceProvider = new DefaultPersistenceServiceProvider(context.ScopeManager);
            context.PersistenceServiceProvider = persistenceServiceProvider;

            // Select is lazy, so the repository components are created only when Initialize
            // enumerates the sequence, which is after the provider is already on the context.
            persistenceServiceProvider.Initialize(repositories.Select(r => r.CreateComponent(context)));
        }
    }
}
