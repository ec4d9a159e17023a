/*
 * Adapts a delegate to IDataComparer. The delegate and provider are fixed at construction and
 * cannot be null. Each AreDifferent call passes the instance and record to the delegate together
 * with the stored provider.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.ObjectRepository.DataComparer
{
    public sealed class DelegateDataComparer<TInstance> : IDataComparer<TInstance> where TInstance : class
    {
        private readonly Func<TInstance, TypedRecord, IPersistenceServiceProvider, bool> _AreDataChanged;
        private readonly IPersistenceServiceProvider _Provider;

        public DelegateDataComparer(Func<TInstance, TypedRecord, IPersistenceServiceProvider, bool> areDataChanged, 
            IPersistenceServiceProvider provider)
        {
            if (areDataChanged==null)
                throw new ArgumentNullException("areDataChanged");
            if (provider==null)
                throw new ArgumentNullException("provider");
            _Provider = provider;
            _AreDataChanged = areDataChanged;
        }

        bool IDataComparer<TInstance>.AreDifferent(TInstance instance, TypedRecord data)
        {
            // The null checks run only in debug builds, so release builds pass null arguments
            // straight to the delegate.
            Debug.Assert(instance != null, "Determine changes of null instance.");
            Debug.Assert(data != null, "Determine chages using null data.");
            try
            {
                return _AreDataChanged(instance, data, _Provider);
            }
            catch (Exception ex)
            {
                // Any exception from the delegate is wrapped, with the original kept as the inner
                // exception. Callers therefore see a single exception type whose message names
                // TInstance.
                throw new PersistingRuntimeException(
                   string.Format(CultureInfo.InvariantCulture, 
                   "Data Comparer error: comparing data of instance of type {0} with data record failed.", typeof(TInstance)), ex);
            }
        }
    }
}
