/*
 * Builds a DelegateTransferManager from one user-supplied action and the context's persistence
 * service provider. The action receives two instances of the same type, the AttachOptions and the
 * provider. CreateComponent throws ArgumentNullException for a null context and a configuration
 * exception when the action is unset.
 */
using System;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.ObjectRepository.TransferManager;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.Repository.ObjectRepository.TransferManager
{
    public sealed class DelegateTransferManagerConfiguration<TInstance> : IComponentConfiguration<ITransferManager<TInstance>> where TInstance : class
    {
        #region IComponentConfiguration<ITransferManager<TInstance>> Members

        /// <summary>
        /// This class does not implement ISupportValidation, so an unset action is reported only
        /// when this method runs.
        /// </summary>
        ITransferManager<TInstance> IComponentConfiguration<ITransferManager<TInstance>>.CreateComponent(IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (TransferDataAction == null)
                throw this.ConfigurationException("Transfer Data action is missing.");

            return new DelegateTransferManager<TInstance>(TransferDataAction, context.PersistenceServiceProvider);
        }

        private Action<TInstance, TInstance, AttachOptions, IPersistenceServiceProvider> _TransferDataAction;
        public Action<TInstance, TInstance, AttachOptions, IPersistenceServiceProvider> TransferDataAction
        {
            get { return _TransferDataAction; }
            set { _TransferDataAction = value; }
        }

        #endregion
    }
}
