/*
 * Adapts a caller-supplied delegate to IAttacher. The constructor captures the delegate and a
 * persistence service provider, both required. ProvideAttachInfo invokes the delegate with the
 * instance, that stored provider and the attach info object for the delegate to fill in. Any
 * exception the delegate throws is wrapped in a PersistingRuntimeException that names TInstance
 * and keeps the original as its inner exception.
 */
using System;
using System.Diagnostics;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.Attacher
{
    public class DelegateAttacher<TInstance, TIdentifier> : IAttacher<TInstance, TIdentifier>, IRuntimeComponent where TInstance : class
    {
        private readonly Action<TInstance, IPersistenceServiceProvider, InstanceAttachInfo<TIdentifier>> _ProvideAttachInfo;
        private readonly IPersistenceServiceProvider _Provider;

        public DelegateAttacher(IPersistenceServiceProvider provider, Action<TInstance, IPersistenceServiceProvider, InstanceAttachInfo<TIdentifier>> provideAttachInfo)
        {
            // Checking both arguments here makes a missing delegate or provider fail at
            // construction rather than at the first attach.
            if (ReferenceEquals(provideAttachInfo, null))
                throw new ArgumentNullException(nameof(provideAttachInfo));
            if (ReferenceEquals(provider, null))
                throw new ArgumentNullException(nameof(provider));

            _Provider = provider;
            _ProvideAttachInfo = provideAttachInfo;
        }

        public void ProvideAttachInfo(TInstance instance, InstanceAttachInfo<TIdentifier> attachInfo)
        {
            // Debug.Assert runs only in builds where DEBUG is defined. In other builds a null
            // instance or attachInfo is passed straight to the delegate.
            Debug.Assert(instance != null, "instance != null");
            Debug.Assert(attachInfo != null, "attachInfo != null");

            try
            {
                _ProvideAttachInfo(instance, _Provider, attachInfo);
            }
            catch (Exception ex)
            {
                throw new PersistingRuntimeException(
                    string.Format("The error is occured due requesting attach info for the instance of type {0}.", typeof(TInstance)),
                    ex);
            }
        }
    }
}
