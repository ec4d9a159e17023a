/*
 * Creates IPersistenceSession objects for callers.
 */
namespace OverStore
{
    public interface IPersistenceSessionFactory
    {
        IPersistenceSession CreateSession();
    }
}
