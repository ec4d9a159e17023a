/*
 * Configuration contract that builds an identifier provider for TIdentifier from the current
 * context; New.Identifier.Scalar returns one implementation.
 */
namespace OverStore.Configuration.IdentifierProvider
{
	using OverStore.Runtime.IdentifierProvider;
	using OverStore.Runtime.OverStoreContext;

	public interface IIdentifierProviderConfiguration<TIdentifier>
	{
		IIdentifierProvider<TIdentifier> CreateIdentifierProvider(IOverStoreContext context);
	}
}
