/*
 * Builds a delegate-based data comparer from a user-supplied comparison function and gives it the
 * context's persistence service provider when the component is created.
 */
using System;
using OverStore.Configuration.Runtime;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.ObjectRepository.DataComparer;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Repository.ObjectRepository.DataComparer
{
    public sealed class DelegateDataComparerConfiguration<TInstance>
        : IComponentConfiguration<IDataComparer<TInstance>> where TInstance : class
    {
        public Func<TInstance, TypedRecord, IPersistenceServiceProvider, bool> CompareFunction { get; set; }

        IDataComparer<TInstance> IComponentConfiguration<IDataComparer<TInstance>>.CreateComponent(
            IOverStoreContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            // The function is checked here rather than when it is set, so it may be assigned or
            // replaced any time before creation; a missing function raises a configuration error.
            if (CompareFunction == null)
                throw this.ConfigurationException("AreDataChanged function is missing.");
            return new DelegateDataComparer<TInstance>(CompareFunction, context.PersistenceServiceProvider);
        }
    }
}
