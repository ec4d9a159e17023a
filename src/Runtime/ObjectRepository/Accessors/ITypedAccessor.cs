/*
 * Typed form of IAccessor; implementations must also provide the untyped members.
 */
namespace OverStore.Runtime.ObjectRepository.Accessors
{
    public interface ITypedAccessor<in TInstance, TValue> : IAccessor
    {
        TValue GetValue(TInstance instance);

        void SetValue(TInstance instance, TValue value);
    }
}
