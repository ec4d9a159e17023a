/*
 * Lets calls made for TInstance reach the persistence of the derived type TRedirectToInstance.
 * Each member casts its instance argument to TRedirectToInstance and its identifier to
 * TRedirectToIdentifier, then calls the matching generic method of the provider with those type
 * arguments. Results flow back as TInstance and TIdentifier through the upcasts the constraints
 * allow. The provider is the only state, and SaveAll leaves saving to the provider's own
 * repositories.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.ObjectRepository
{
    /// <summary>
    /// Repository of TInstance that forwards every call to the provider's repository of the derived
    /// type TRedirectToInstance, casting instances and identifiers both ways.
    /// </summary>
    public sealed class RedirectObjectRepository<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>
        : IEntityRegistry<TInstance, TIdentifier>
        where TInstance : class
        where TRedirectToInstance : class, TInstance
        where TRedirectToIdentifier : TIdentifier
    {
        /// <summary>
        /// Target of every forwarded call; for DefaultPersistenceServiceProvider each call becomes
        /// a lookup of the repository registered for TRedirectToInstance.
        /// </summary>
        private readonly IPersistenceServiceProvider _Provider;

        public RedirectObjectRepository(IPersistenceServiceProvider provider)
        {
            if (ReferenceEquals(provider, null))
                throw new ArgumentNullException("provider");

            _Provider = provider;
        }

        /// <summary>
        /// Reported as TInstance, so a provider that keys repositories by this property, as
        /// DefaultPersistenceServiceProvider.Initialize does, files this repository under the base
        /// type and sends TInstance calls here.
        /// </summary>
        public Type Type
        {
            get { return typeof(TInstance); }
        }

        public TIdentifier GetIdentifier(TInstance instance)
        {
            // The cast throws InvalidCastException for an instance that is a TInstance but not a
            // TRedirectToInstance; a null instance passes through as null.
            return _Provider.GetIdentifier<TRedirectToInstance, TRedirectToIdentifier>((TRedirectToInstance)instance);
        }

        public void PutNewIdentifier(TInstance instance, TIdentifier newIdentifier)
        {
            // Both casts are checked at run time, so an identifier whose runtime type is not
            // TRedirectToIdentifier throws InvalidCastException before the provider is reached.
            _Provider.PutNewIdentifier((TRedirectToInstance)instance, (TRedirectToIdentifier)newIdentifier);
        }

        public TInstance GetInstance(TIdentifier identifier)
        {
            return _Provider.GetInstance<TRedirectToInstance, TRedirectToIdentifier>((TRedirectToIdentifier)identifier);
        }

        public TInstance GetInstanceOrDefault(TIdentifier identifier)
        {
            return _Provider.GetInstanceOrDefault<TRedirectToInstance, TRedirectToIdentifier>((TRedirectToIdentifier)identifier);
        }

        public TInstance GetInstance(TIdentifier identifier, TypedRecord data)
        {
            return _Provider.GetInstance<TRedirectToInstance, TRedirectToIdentifier>((TRedirectToIdentifier)identifier, data);
        }

        public bool Reload(TInstance instance)
        {
            return _Provider.Reload((TRedirectToInstance)instance);
        }

        public void Save(TInstance instance)
        {
            _Provider.Save((TRedirectToInstance)instance);
        }

        public void MarkAsDeleted(TInstance instance)
        {
            _Provider.MarkAsDeleted((TRedirectToInstance)instance);
        }

        public void MarkAsDirty(TInstance instance)
        {
            _Provider.MarkAsDirty((TRedirectToInstance)instance);
        }

        public void Add(TInstance instance)
        {
            _Provider.Add((TRedirectToInstance)instance);
        }

        public TInstance Attach(TInstance instance)
        {
            return _Provider.Attach((TRedirectToInstance)instance);
        }

        public IEnumerable<TInstance> ExecuteObjectReader<TParameter>(TParameter parameter) where TParameter : class
        {
            // The provider's sequence of TRedirectToInstance is returned as is; IEnumerable
            // covariance between class types makes it a sequence of TInstance without copying.
            return _Provider.ExecuteObjectReader<TRedirectToInstance, TParameter>(parameter);
        }

        public IEnumerable<TInstance> ExecuteObjectReader()
        {
            return _Provider.ExecuteObjectReader<TRedirectToInstance>();
        }

        /// <summary>
        /// Does nothing; saving is left to the repository of TRedirectToInstance.
        /// </summary>
        public void SaveAll()
        {
        }
    }
}
