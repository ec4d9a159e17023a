/*
 * Builds a scalar identifier provider from a configured identifier name. CreateComponent requires
 * a context and a name that is neither null nor empty, then passes the name to
 * ScalarIdentifierProvider. The context is only checked; nothing else reads it.
 */
using System;
using OverStore.Runtime.IdentifierProvider;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;

namespace OverStore.Configuration.IdentifierProvider
{
	public sealed class ScalarIdentifierProviderConfiguration<TIdentifier> : IComponentConfiguration<IIdentifierProvider<TIdentifier>>
	{
		#region HAS - Identifier Name
		private String fIdentifierName;
		public String IdentifierName
		{
			get { return fIdentifierName; }
			set { fIdentifierName = value; }
		}
		#endregion

		#region IMPL - IIdentifierProviderConfiguration<TIdentifier> - CreateIdentifierProvider
		public IIdentifierProvider<TIdentifier> CreateComponent ( IOverStoreContext context )
		{
			if ( Object.ReferenceEquals ( context, null ) )
				throw new ArgumentNullException ( "context" );
			
			// An empty string is rejected just as null is, raising a configuration exception
			// instead of building a provider with no name.
			if ( String.IsNullOrEmpty ( IdentifierName ) )
				throw ConfigurationExceptionExtension.ConfigurationException<ScalarIdentifierProviderConfiguration<TIdentifier>> ( this,  "Identifier Name is missing." );
			
			return new ScalarIdentifierProvider<TIdentifier> ( IdentifierName );
		}
		#endregion
	}
}
