/*
 * Untyped reading and writing of one value on an object instance.
 */
namespace OverStore.Runtime.ObjectRepository.Accessors
{
    public interface IAccessor
    {
        object GetValue(object instance);

        void SetValue(object instance, object value);
    }
}
