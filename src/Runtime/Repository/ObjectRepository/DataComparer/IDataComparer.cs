/*
 * Contract for telling whether an instance's state differs from a typed data record.
 */
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.ObjectRepository.DataComparer
{
    public interface IDataComparer<TInstance> : IRuntimeComponent where TInstance : class
    {
        bool AreDifferent(TInstance instance, TypedRecord data);
    }
}
