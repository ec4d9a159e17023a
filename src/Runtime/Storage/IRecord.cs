/*
 * Looks a value up by name and reports success through a bool.
 */
namespace OverStore.Runtime.Storage
{
    public interface IRecord
    {
        bool TryGetValue(string name, out object result);
    }
}
