namespace OverStore.Runtime.Configuration
{
    using System.Collections.Generic;
    using OverStore.Configuration;
    using OverStore.Configuration.PersistenceServiceProvider;
    using Logger;
    using ObjectRepository;
    using OverStoreContext;
    using Scoping.Manager;
    using Storage;

    /// <summary>
    /// Settings shared by the whole runtime; each session created from them gets its own scope
    /// manager, logger, data storage and repositories.
    /// </summary>
    public abstract class CommonRuntimeConfiguration : IPersistenceSessionFactory
    {
        /// <summary>
        /// Logger configuration; null means no logging.
        /// </summary>
        public IComponentConfiguration<ILogger> Logger { get; set; }

        public IPersistenceSession CreateSession()
        {
            var context = new OverStoreContextImplementation(new OperationScopeManager());
            if (Logger != null)
                context.Logger = Logger.CreateComponent(context);
            context.DataStorage = CreateDataStorage(context);
            new DefaultPersistenceServiceProviderConfiguration().SetupContext(context, GetRepositories());
            var session = new PersistenceSession(context);
            context.CurrentSession = session;
            return session;
        }

        /// <summary>
        /// Creates the data storage of a new session.
        /// </summary>
        protected abstract IDataStorage CreateDataStorage(IOverStoreContext context);

        /// <summary>
        /// Gets the configurations of the repositories that every session gets.
        /// </summary>
        protected abstract IEnumerable<IComponentConfiguration<IRepositoryBase>> GetRepositories();
    }
}
