/*
 * Defers loading of instances that implement IDefferedLoadingSupport. LoadOrDeffer never loads at
 * once. It subscribes to the instance's LoadingRequired event and stores the load action under the
 * instance's registry identifier. When the event fires, the handler unsubscribes, removes the
 * pending entry and runs the action inside an OperationScope that is completed only if the action
 * returns normally. IsWaitForLoading reports whether an action is still pending for an instance's
 * identifier.
 */
using OverStore.Scoping;
using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Repository.DefferedLoader
{
    public sealed class InterfaceDefferedLoader<TInstance, TIdentifier>: IDefferedLoader<TInstance>
        where TInstance: class, IDefferedLoadingSupport
    {
        private readonly PersistenceServiceProvider.IPersistenceServiceProvider _Provider;

        /// <summary>
        /// Fetched from the provider on first access and kept afterwards.
        /// </summary>
        private IRegistry<TInstance, TIdentifier> _Registry;
        private IRegistry<TInstance, TIdentifier> Registry
        {
            get
            {
                if (_Registry == null)
                    _Registry = _Provider.GetRegistry<TInstance, TIdentifier>();

                return _Registry;
            }
        }

        /// <summary>
        /// One pending action per identifier. Registering the same identifier again replaces the
        /// earlier action.
        /// </summary>
        private readonly Dictionary<TIdentifier, Action<TInstance>> _WaitInstances = new Dictionary<TIdentifier, Action<TInstance>>();

        #region .Ctor

        public InterfaceDefferedLoader(PersistenceServiceProvider.IPersistenceServiceProvider provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            _Provider = provider;
        }

        #endregion

        #region IDefferedLoader<TInstance> Members

        /// <summary>
        /// Always defers and never loads immediately.
        /// </summary>
        public void LoadOrDeffer(TInstance instance, Action<TInstance> loadAction)
        {
            RegisterForDefferLoading(instance, loadAction);
        }

        public bool IsWaitForLoading(TInstance instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            TIdentifier identifier = Registry.GetIdentifier(instance);
            return _WaitInstances.ContainsKey(identifier);
        }

        #endregion

        private void RegisterForDefferLoading(TInstance instance, Action<TInstance> loadAction)
        {
            // Removed first, so an instance registered twice still has one handler.
            instance.LoadingRequired -= OnInstanceLoadingRequired;
            instance.LoadingRequired += OnInstanceLoadingRequired;

            // The key is the identifier at the time of registration. The handler looks up the
            // identifier current when the event fires, so the two must match for the action to
            // run.
            TIdentifier identifier = Registry.GetIdentifier(instance);
            _WaitInstances[identifier] = loadAction;
        }

        private void OnInstanceLoadingRequired(object sender, EventArgs e)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");

            IDefferedLoadingSupport loadingSupportInstance = sender as IDefferedLoadingSupport;
            if (loadingSupportInstance == null)
                throw new ArgumentException("sender");

            // Unsubscribing comes first, so one registration can trigger the action at most once.
            loadingSupportInstance.LoadingRequired -= OnInstanceLoadingRequired;
            
            TInstance instance = sender as TInstance;
            if (instance == null)
                throw new ArgumentException("sender");

            TIdentifier identifier = Registry.GetIdentifier(instance);

            Action<TInstance> loadAction;
            // The entry is removed before loading, so IsWaitForLoading no longer reports true for
            // this identifier.
            if (_WaitInstances.TryGetValue(identifier, out loadAction))
            {
                _WaitInstances.Remove(identifier);
                // If loadAction throws, Complete is skipped and the scope is disposed without
                // completion. The entry is already removed and the handler detached, so a later
                // event does not retry.
                using (var operationScope = new OperationScope())
                {
                    loadAction(instance);
                    operationScope.Complete();
                }
            }
        }

        #region IRuntimeComponent Members

        public bool IsEnabled
        {
            get { return true; }
        }

        #endregion     
    }
}
