/*
 * Creates RedirectRepository instances over the context's persistence service provider. The
 * constraints require the redirect target types to derive from TInstance and TIdentifier.
 */
using System;

using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository;

namespace OverStore.Configuration.Repository
{
    public sealed class RedirectRepositoryConfiguration<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier> : IComponentConfiguration<IRepository<TInstance>>, IComponentConfiguration<IRepositoryBase>
        where TInstance : class
        where TRedirectToInstance : class, TInstance
        where TRedirectToIdentifier : TIdentifier
    {
        public IRepository<TInstance> CreateComponent(IOverStoreContext currentContext)
        {
            if (currentContext == null) 
                throw new ArgumentNullException("currentContext");

            return new RedirectRepository<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>(currentContext.PersistenceServiceProvider);
        }

        /// <summary>
        /// The IRepositoryBase view delegates to the typed method, so both interfaces yield the
        /// same repository kind and WithRepository's cast to
        /// IComponentConfiguration&lt;IRepositoryBase&gt; succeeds.
        /// </summary>
        IRepositoryBase IComponentConfiguration<IRepositoryBase>.CreateComponent(IOverStoreContext currentContext)
        {
            return this.CreateComponent(currentContext);
        }
    }
}
