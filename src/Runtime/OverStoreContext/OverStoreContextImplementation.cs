namespace OverStore.Runtime.OverStoreContext
{
    using System;
    using OverStore.Runtime.Logger;
    using OverStore.Runtime.PersistenceServiceProvider;
    using OverStore.Runtime.Storage;
    using OverStore.Scoping.Manager;

    /// <summary>
    /// The context of one session; its services are set one after another while the session is
    /// created.
    /// </summary>
    public sealed class OverStoreContextImplementation : IOverStoreContext
    {
        private readonly OperationScopeManager _ScopeManager;

        public OverStoreContextImplementation(OperationScopeManager scopeManager)
        {
            if (ReferenceEquals(scopeManager, null))
                throw new ArgumentNullException("scopeManager");
            _ScopeManager = scopeManager;
        }

        public IPersistenceSession CurrentSession { get; set; }

        public IPersistenceServiceProvider PersistenceServiceProvider { get; set; }

        public IDataStorage DataStorage { get; set; }

        /// <summary>
        /// Null when nothing is logged.
        /// </summary>
        public ILogger Logger { get; set; }

        public OperationScopeManager ScopeManager
        {
            get { return _ScopeManager; }
        }
    }
}
