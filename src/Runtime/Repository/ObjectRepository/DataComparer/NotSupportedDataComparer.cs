/*
 * Data comparer for types where change detection is unavailable. Every AreDifferent call throws
 * PersistenceOperationIsNotSupportedException after debug-only null checks on its arguments.
 */
using System.Diagnostics;
using OverStore.Exceptions;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.ObjectRepository.DataComparer
{
    public sealed class NotSupportedDataComparer<TInstance> : IDataComparer<TInstance> where TInstance : class
    {
        bool IDataComparer<TInstance>.AreDifferent(TInstance instance, TypedRecord data)
        {
            Debug.Assert(instance != null, "Determining data changes of null instance.");
            Debug.Assert(data != null, "Determining data changes using null data.");
            // Callers must not expect this comparer to ever return a value.
            throw new PersistenceOperationIsNotSupportedException("Determining of data changes is not supported.");
        }
    }
}
