/*
 * Builds a RedirectObjectRepository from the context's persistence service provider alone. The
 * constraints require the redirect-to instance type to derive from TInstance and the redirect-to
 * identifier type to derive from TIdentifier.
 */
using System;
using OverStore.Runtime.ObjectRepository;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.ObjectRepository
{
  /// <summary>
  /// Class represents configuration of Object Repository with redirect
  /// </summary>
  public class RedirectObjectRepositoryConfiguration<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier> : IComponentConfiguration<IRepository<TInstance>>, IComponentConfiguration<IRepositoryBase>
                                                                     where TInstance : class 
                                                                     where TRedirectToInstance : class, TInstance
                                                                     where TRedirectToIdentifier : TIdentifier
  {
    public IRepository<TInstance> CreateComponent(IOverStoreContext context)
    {
      if(object.ReferenceEquals(context, null)) throw new ArgumentNullException("context");
      return new RedirectObjectRepository<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>(context.PersistenceServiceProvider);
    }

    /// <summary>
    /// Returns the same repository as the typed CreateComponent, so a null context throws there as
    /// well.
    /// </summary>
    IRepositoryBase IComponentConfiguration<IRepositoryBase>.CreateComponent(IOverStoreContext context)
    {
      return CreateComponent(context);
    }
  }
}
