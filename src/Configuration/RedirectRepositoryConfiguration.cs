/*
 * Builds a RedirectRepository for TInstance whose generic constraints require the redirect
 * instance type to derive from TInstance and the redirect identifier type to derive from
 * TIdentifier. The generic CreateObjectRepository does the work, and the explicit
 * IRepositoryConfigurationBase members forward to it, so non-generic callers get the same
 * repository, registered under typeof(TInstance).
 */
using System;
using OverStore.Configuration.Repository;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository;

namespace OverStore.Configuration
{
    /// <summary>
    /// Configures redirect repository object instances.
    /// </summary>
    /// <typeparam name="TInstance">The persistence object type.</typeparam>
    /// <typeparam name="TRedirectToInstance">The clrtype to redirectTo.</typeparam>
    public sealed class RedirectRepositoryConfiguration<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier> : IRepositoryConfiguration<TInstance>, IRepositoryConfigurationBase
        where TInstance : class
        where TRedirectToInstance : class, TInstance
        where TRedirectToIdentifier : TIdentifier
    {
        #region IRepositoryConfiguration<TInstance> Members

        public IRepository<TInstance> CreateObjectRepository(IOverStoreContext currentContext)
        {
            if (currentContext == null)
                throw new ArgumentNullException("currentContext");

            // Only the context's PersistentServiceProvider is passed on, and the configuration
            // holds no state, so each call builds a new repository.
            return new RedirectRepository<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>(currentContext.PersistentServiceProvider);
        }

        #endregion

        #region IRepositoryConfigurationBase Members

        /// <summary>
        /// Goes through the public method so the null check on currentContext applies here too.
        /// </summary>
        IRepositoryBase IRepositoryConfigurationBase.CreateRepository(IOverStoreContext currentContext)
        {
            return CreateObjectRepository(currentContext);
        }

        Type IRepositoryConfigurationBase.Type
        {
            get { return typeof(TInstance); }
        }

        #endregion
    }
}
