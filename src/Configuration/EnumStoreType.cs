/*
 * Enumerates two store types, StoreByValue and StoreByName; the enum's default value is
 * StoreByValue.
 */
namespace OverStore.Configuration
{
	public enum EnumStoreType
	{
		StoreByValue,
		StoreByName,
	}
}
