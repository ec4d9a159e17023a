/*
 * Builds a scalar identifier provider configuration that names the field holding the identifier; a
 * null or empty name throws ArgumentNullException. The ReadVariant overloads build the same
 * configuration inline.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using OverStore.Configuration.IdentifierProvider;

	public static partial class New
	{
		public static class Identifier
		{
			public static IIdentifierProviderConfiguration<TIdentifier> Scalar<TIdentifier>(string identifierFieldName)
			{
				if (string.IsNullOrEmpty(identifierFieldName)) throw new ArgumentNullException("identifierFieldName");

				return new ScalarIdentifierProviderConfiguration<TIdentifier>
				       	{
				       		IdentifierName = identifierFieldName
				       	};
			}
		}
	}
}
