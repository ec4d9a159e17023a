/*
 * A data comparer that reports every instance as different from any record.
 */
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.ObjectRepository.DataComparer
{
    public sealed class PessimisticDataComparer<TInstance>: IDataComparer<TInstance>
        where TInstance: class
    {
        #region IDataComparer<TInstance> Members

        /// <summary>
        /// Returns true without looking at the instance or the record.
        /// </summary>
        bool IDataComparer<TInstance>.AreDifferent(TInstance instance, TypedRecord data)
        {
            return true;
        }

        #endregion
    }
}
