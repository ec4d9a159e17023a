/*
 * Exposes a repository and registry for TInstance that forward each operation to the repository
 * and registry of the subtype TRedirectToInstance. Both targets come from the persistence service
 * provider. They are looked up on first use and cached, so the provider must be able to supply
 * them when a member is first called, not at construction. Instances and identifiers are cast to
 * the redirect types going in and back to the outer types coming out. Only Type, InstanceType and
 * IdentifierType answer locally, using the outer types.
 */
using System;
using System.Diagnostics;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository
{
    public sealed class RedirectRepository<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier> : IRepository<TInstance>, IRegistry<TInstance, TIdentifier>
        where TInstance : class
        where TRedirectToInstance : class, TInstance
        where TRedirectToIdentifier : TIdentifier
    {
        private readonly IPersistenceServiceProvider _RepositoryLocator;
        private IRepository<TRedirectToInstance> _RedirectToRepository;
        private IRegistry<TRedirectToInstance, TRedirectToIdentifier> _RedirectToRegistry;

        /// <summary>
        /// The first access asks the provider and later accesses reuse the cached reference. If the
        /// provider returns null, the lookup repeats on every access.
        /// </summary>
        private IRepository<TRedirectToInstance> RedirectToRepository
        {
            get
            {
                if (_RedirectToRepository == null)
                    _RedirectToRepository = _RepositoryLocator.GetRepository<TRedirectToInstance>();

                return _RedirectToRepository;
            }
        }

        private IRegistry<TRedirectToInstance, TRedirectToIdentifier> RedirectToRegistry
        {
            get
            {
                if (_RedirectToRegistry == null)
                    _RedirectToRegistry = _RepositoryLocator.GetRegistry<TRedirectToInstance, TRedirectToIdentifier>();

                return _RedirectToRegistry;
            }
        }

        public RedirectRepository(IPersistenceServiceProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            _RepositoryLocator = provider;
        }

        #region IRepository<TInstance> Members

        public Type Type
        {
            get { return typeof (TInstance); }
        }

        public void Reload(TInstance instance)
        {
            Debug.Assert(instance != null, "Reload null instance");

            // Casting through Object performs a runtime type check, so a TInstance that is not a
            // TRedirectToInstance throws InvalidCastException here. The same check applies in
            // every forwarding method below.
            RedirectToRepository.Reload((TRedirectToInstance) (Object) instance);
        }

        public void Reload<TParameter>(TInstance instance, TParameter parameter) where TParameter : class
        {
            Debug.Assert(instance != null, "Reload null instance");
            Debug.Assert(parameter != null, "Reload with null parameters");

            RedirectToRepository.Reload((TRedirectToInstance) (Object) instance, parameter);
        }

        public void Save(TInstance instance)
        {
            Debug.Assert(instance != null, "Save null instance");

            RedirectToRepository.Save((TRedirectToInstance) (Object) instance);
        }

        public void AcceptChanges(TInstance instance)
        {
            Debug.Assert(instance != null, "Accept changes of null instance.");

            RedirectToRepository.AcceptChanges((TRedirectToInstance) (Object) instance);
        }

        /// <summary>
        /// Takes no instance, so the call applies to the target repository as a whole.
        /// </summary>
        public void SaveAll()
        {
            RedirectToRepository.SaveAll();
        }

        public void MarkAsDeleted(TInstance instance)
        {
            Debug.Assert(instance != null, "Mark null instance as deleted");

            RedirectToRepository.MarkAsDeleted((TRedirectToInstance) (Object) instance);
        }

        public void Add(TInstance instance)
        {
            Debug.Assert(instance != null, "Add null instance");

            RedirectToRepository.Add((TRedirectToInstance)(Object)instance);
        }

        public TInstance Attach(TInstance instance, AttachOptions options)
        {
            Debug.Assert(instance != null, "Attaching null instance.");

            // The result from the target repository is cast back to TInstance. This cannot fail,
            // because TRedirectToInstance derives from TInstance and both are reference types, so
            // a null result stays null.
            return (TInstance) (object) RedirectToRepository.Attach((TRedirectToInstance) (object) instance, options);
        }

        public TInstance Attach<TParameter>(TInstance instance, TParameter parameter, AttachOptions options) where TParameter : class
        {
            Debug.Assert(instance != null, "instance != null");
            Debug.Assert(parameter != null, "parameter != null");

            return (TInstance) (object)RedirectToRepository.Attach((TRedirectToInstance) (object) instance, parameter, options);
        }

        #endregion

        #region IRegistry<TInstance,TIdentifier> Members

        public TIdentifier GetIdentifier(TInstance instance)
        {
            Debug.Assert(instance != null, "Get Identifier of null object");

            // Because TRedirectToIdentifier derives from or equals TIdentifier, this outbound cast
            // succeeds. The inbound casts in GetInstance and UpdateIdentifier are checked at run
            // time and throw for an identifier of any other TIdentifier type.
            return (TIdentifier)(object)RedirectToRegistry.GetIdentifier((TRedirectToInstance) (object) instance);
        }

        public TInstance GetInstance(TIdentifier identifier)
        {
            // ReferenceEquals boxes a value-type identifier and is then never true. The assertion
            // therefore catches null only for reference-type or nullable identifiers.
            Debug.Assert(!ReferenceEquals(identifier, null), "Get Instance by null identifier");

            return (TInstance) (Object) RedirectToRegistry.GetInstance((TRedirectToIdentifier) (Object) identifier);
        }

        public TInstance GetInstance(TIdentifier identifier, ITypedRecord data)
        {
            Debug.Assert(!ReferenceEquals(identifier, null), "Get Instance by null identifier");
            Debug.Assert(data != null, "Get Instance using null data");

            return (TInstance) (Object) RedirectToRegistry.GetInstance((TRedirectToIdentifier) (Object) identifier, data);
        }

        public void UpdateIdentifier(TInstance instance, TIdentifier newIdentifier)
        {
            Debug.Assert(instance != null, "Update identifier for null instance");
            Debug.Assert(!ReferenceEquals(newIdentifier, null), "Update instance identifier with new value null");

            RedirectToRegistry.UpdateIdentifier((TRedirectToInstance)(Object)instance, (TRedirectToIdentifier)(Object)newIdentifier);
        }

        #endregion

        #region IRegistryBase Members

        /// <summary>
        /// Reports the outer types rather than the redirect target's types, so code inspecting this
        /// registry sees TInstance and TIdentifier.
        /// </summary>
        Type IRegistryBase.InstanceType
        {
            get { return typeof(TInstance); }
        }

        Type IRegistryBase.IdentifierType
        {
            get { return typeof(TIdentifier); }
        }

        #endregion
    }
}
