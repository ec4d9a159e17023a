/*
 * Contract for creating a default read variant of TItem from the current context; unlike the
 * parameterized variant, it takes no parameter type.
 */
using OverStore.Configuration.IdentifierProvider;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.ObjectReader.ReadVariants
{
	using OverStore.Configuration.Validation;
	using Runtime.ObjectReader.ReadVariants;

	public interface IDefaultReadVariantConfiguration<TItem> where TItem : class
	{
		IDefaultReadVariant<TItem> CreateReadVariant(IOverStoreContext currentContext);
	}
}
