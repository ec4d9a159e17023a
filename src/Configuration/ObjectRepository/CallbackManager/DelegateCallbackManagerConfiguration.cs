/*
 * Configures a callback manager for TInstance from a list of delegates. Each delegate takes the
 * instance, the persistence operation and a persistence service provider, and returns a bool.
 * AddCallback grows that list. Reference adds a callback that carries an owner's loading, adding,
 * deletion marking and saving over to the object returned by a getter. CreateComponent passes the
 * accumulated delegates and the context's provider to a DelegateCallbackManager.
 */
namespace OverStore.Configuration.ObjectRepository.CallbackManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Runtime.ObjectRepository.CallbackManager;

    public sealed class DelegateCallbackManagerConfiguration<TInstance> :
        IComponentConfiguration<ICallbackManager<TInstance>>
        where TInstance : class
    {
        public IEnumerable<Func<TInstance, PersistenceOperation, Runtime.PersistenceServiceProvider.IPersistenceServiceProvider, bool>> CallbackDelegates { get; set; }

        public ICallbackManager<TInstance> CreateComponent(OverStore.Runtime.OverStoreContext.IOverStoreContext context)
        {
            if (ReferenceEquals(context, null)) throw new ArgumentNullException("context");
            // The delegate list is still null if no callback was ever added, and it is passed on
            // as it is.
            return new DelegateCallbackManager<TInstance>(context.PersistenceServiceProvider, this.CallbackDelegates);
        }

        public DelegateCallbackManagerConfiguration<TInstance> Reference<TReferenceType>(Func<TInstance, TReferenceType> getReference) where TReferenceType : class
        {
            // The container captures the getter so that its Callback method can be stored as an
            // ordinary delegate in the list.
            var container = new ReferenceContainer<TReferenceType>(getReference);
            return this.AddCallback(container.Callback);
        }

        public DelegateCallbackManagerConfiguration<TInstance> AddCallback(Func<TInstance, PersistenceOperation, Runtime.PersistenceServiceProvider.IPersistenceServiceProvider, bool> callback)
        {
            if (ReferenceEquals(callback, null)) throw new ArgumentNullException("callback");

            // Copies the current sequence, or an empty one, into a new list and assigns it back,
            // so a caller-supplied sequence is not modified; each call copies all earlier
            // callbacks.
            List<Func<TInstance, PersistenceOperation, OverStore.Runtime.PersistenceServiceProvider.IPersistenceServiceProvider, bool>> targetList = (this.CallbackDelegates ?? Enumerable.Empty<Func<TInstance, PersistenceOperation, OverStore.Runtime.PersistenceServiceProvider.IPersistenceServiceProvider, bool>>()).ToList();
            targetList.Add(callback);
            this.CallbackDelegates = targetList;

            return this;
        }

        private class ReferenceContainer<TReference> where TReference : class
        {
            private readonly Func<TInstance, TReference> _GetReference;

            public ReferenceContainer(Func<TInstance, TReference> getReference)
            {
                if (ReferenceEquals(getReference, null)) throw new ArgumentNullException("getReference");
                _GetReference = getReference;
            }

            public bool Callback(TInstance instance, PersistenceOperation operation, Runtime.PersistenceServiceProvider.IPersistenceServiceProvider provider)
            {
                // The getter runs on every operation; a null result means there is nothing to
                // carry over.
                TReference reference = this._GetReference.Invoke(instance);
                if (!ReferenceEquals(reference, null))
                {
                    // Operations not listed here, such as Loading or Deleting, trigger nothing on
                    // the referenced object.
                    switch (operation)
                    {
                        case PersistenceOperation.Loaded:
                            provider.Reload(reference);
                            break;
                        case PersistenceOperation.Adding:
                            provider.Add(reference);
                            break;
                        case PersistenceOperation.MarkingAsDeleted:
                            provider.MarkAsDeleted(reference);
                            break;
                        // An inserted or updated owner stores the reference's key, so the
                        // reference is saved before the owner's write; otherwise after it.
                        case PersistenceOperation.Inserting:
                        case PersistenceOperation.Updating:
                        case PersistenceOperation.Saved:
                            provider.Save(reference);
                            break;
                    }
                }
                // Returns true for every operation, including when the reference is null.
                return true;
            }
        }
    }
}
