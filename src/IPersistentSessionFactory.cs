/*
 * Creates IPersistentSession instances, each of which the caller should dispose.
 */
namespace OverStore
{
	public interface IPersistentSessionFactory
	{
		IPersistentSession CreateSession();
	}
}
