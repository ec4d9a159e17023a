/*
 * Contract for creating a read variant of TItem that is driven by a parameter object. Both TItem
 * and TParameter must be reference types, and the variant is built from the current context.
 */
using OverStore.Configuration.IdentifierProvider;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.ObjectReader.ReadVariants
{
	using OverStore.Configuration.Validation;
	using Runtime.ObjectReader.ReadVariants;

	public interface IParameterizedReadVariantConfiguration<TItem, TParameter> where TItem : class where TParameter : class
	{
		IParameterizedReadVariant<TItem, TParameter> CreateReadVariant(IOverStoreContext currentContext);
	}
}
