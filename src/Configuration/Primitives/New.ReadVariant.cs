/*
 * Creates default and parameterized read-variant configurations for an item type. The
 * parameterless overloads return bare configurations. The other overloads set a scalar identifier
 * provider over the given id column and the flag for building objects from the result set.
 */
namespace OverStore.Configuration.Primitives
{
	using System;
	using OverStore.Configuration.IdentifierProvider;
	using OverStore.Configuration.ObjectReader.ReadVariants;

	public static partial class New
	{
		public static class ReadVariant
		{
			/// <summary>
			/// TItemIdentifier is the type given to the scalar identifier provider, and TParameter
			/// must be a reference type.
			/// </summary>
			public static ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter> Parameterized<TItem, TItemIdentifier, TParameter>()
				where TItem : class
				where TParameter : class
			{
				return new ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter>();
			}

			public static ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter> Parameterized<TItem, TItemIdentifier, TParameter>(string idColumn, bool useResultsetForObjectConstruction)
				where TItem : class
				where TParameter : class
			{
				// A null or empty idColumn throws before any configuration is built; with idColumn
				// "Id", the provider's IdentifierName is "Id".
				if (string.IsNullOrEmpty(idColumn)) throw new ArgumentNullException("idColumn");
				return new ParameterizedReadVariantConfiguration<TItem, TItemIdentifier, TParameter>
				       	{
				       		IdentifierProvider = new ScalarIdentifierProviderConfiguration<TItemIdentifier>
				       		                     	{
				       		                     		IdentifierName = idColumn
				       		                     	},
				       		UseResultSetForObjectConstruction = useResultsetForObjectConstruction
				       	};
			}

			/// <summary>
			/// Same as Parameterized but with no parameter type, so only TItem has to be a
			/// reference type.
			/// </summary>
			public static DefaultReadVariantConfiguration<TItem, TItemIdentifier> Default<TItem, TItemIdentifier>()
				where TItem : class
			{
				return new DefaultReadVariantConfiguration<TItem, TItemIdentifier>();
			}

			public static DefaultReadVariantConfiguration<TItem, TItemIdentifier> Default<TItem, TItemIdentifier>(string idColumn, bool useResultsetForObjectConstruction)
				where TItem : class
			{
				// Same check and same provider setup as the parameterized overload.
				if (string.IsNullOrEmpty(idColumn)) throw new ArgumentNullException("idColumn");
				return new DefaultReadVariantConfiguration<TItem, TItemIdentifier>
				       	{
				       		IdentifierProvider = new ScalarIdentifierProviderConfiguration<TItemIdentifier>
				       		                     	{
				       		                     		IdentifierName = idColumn
				       		                     	},
				       		UseResultSetForObjectConstruction = useResultsetForObjectConstruction
				       	};
			}
		}
	}
}
