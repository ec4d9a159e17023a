/*
 * Copies data from an instance being attached into the actual instance by calling a
 * caller-supplied delegate. It passes the attach options and the provider given at construction,
 * and wraps any failure.
 */
using System;
using System.Diagnostics;

using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.Repository.ObjectRepository.TransferManager
{
    /// <summary>
    /// Переносит данные из одного экземпляра в другой при
    /// присоединениях с помощью делегата.
    /// </summary>
    /// <typeparam name="TInstance">Тип экземпляров данных.</typeparam>
    public sealed class DelegateTransferManager<TInstance> : ITransferManager<TInstance>, IRuntimeComponent
        where TInstance : class
    {
        /// <summary>
        /// Создает экзмпляр сласса <see cref="DelegateTransferManager{TInstance}"/>
        /// </summary>
        public DelegateTransferManager(
            Action<TInstance, 
                TInstance, 
                AttachOptions, 
                IPersistenceServiceProvider> transferData, 
            IPersistenceServiceProvider provider)
        {
            // The delegate and the provider are both required; a null for either throws
            // ArgumentNullException here rather than at transfer time.
            if (transferData == null)
                throw new ArgumentNullException("transferData");

            if (provider == null)
                throw new ArgumentNullException("provider");

            this._TransferData = transferData;
            this._PersistenceServiceProvider = provider;
        }

        private readonly Action<TInstance, TInstance, AttachOptions, IPersistenceServiceProvider> _TransferData;
        private readonly IPersistenceServiceProvider _PersistenceServiceProvider;

        /// <summary>
        /// Explicit implementation, so this method can be reached only through ITransferManager.
        /// </summary>
        void ITransferManager<TInstance>.TransferData(TInstance instanceBeingAttached, TInstance actualInstance, AttachOptions options)
        {
            // These asserts check the arguments only in debug builds.
            Debug.Assert(instanceBeingAttached != null, "Attaching null instance.");
            Debug.Assert(actualInstance != null, "Attach to null actual instance.");

            // Any exception from the delegate comes out as a TransferManagerException with the
            // original as its inner exception, so callers can catch a single type.
            try
            {
                this._TransferData(instanceBeingAttached, actualInstance, options, this._PersistenceServiceProvider);
            }
            catch (Exception e)
            {
                throw new TransferManagerException("The error occured during coping data.", e);
            }
        }
    }
}
