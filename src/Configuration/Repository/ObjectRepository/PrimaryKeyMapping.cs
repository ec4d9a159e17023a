/*
 * Maps an instance's primary-key property to a non-null key column, together with a required
 * identifier generator configuration. Reading the key for storage goes through the persistence
 * service provider rather than the getter, so the value written is the identifier the provider
 * tracks. When the column is database generated, SetInstanceValue looks in the returned record for
 * a column prefixed with "new__". It pushes any differing value back to the provider, so a
 * database-assigned key replaces the provisional one.
 */
using System;
using OverStore.Sql.TableSchema;
using OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.CallbackManager;

namespace OverStore.Configuration.Repository.ObjectRepository
{
	public class PrimaryKeyMapping<TInstance, TValue> : MappingBase <TInstance, TValue> where TInstance : class
	{
		public PrimaryKeyMapping ( string column,
		                           Func<TInstance, TValue> getValueFunc,
		                          Action<TInstance, TValue> setValueAction,
		                          IComponentConfiguration<IdentifierGenerator<TInstance, TValue>> generator ) 
			: base ( column, null, getValueFunc, setValueAction )
		{
			if ( Object.ReferenceEquals ( generator, null ) )
				throw new ArgumentNullException ( "generator" );

			Generator = generator;
		}

		#region HAS - Is DB generated identifier
		private bool hasIsDbGeneratedId;
		public bool IsDbGenerated
		{
			get { return hasIsDbGeneratedId; }
			set { hasIsDbGeneratedId = value; }
		}
		#endregion
		#region HAS - Configuration for Generator
		IComponentConfiguration<IdentifierGenerator<TInstance, TValue>> fGenerator;
		public IComponentConfiguration<IdentifierGenerator<TInstance, TValue>> Generator
		{
			get { return fGenerator; }
			private set { fGenerator = value; }
		}
		#endregion

		#region IMPL - Instance value CLR data - GetInstanceValue
		public override object GetInstanceValue ( TInstance instance, IPersistenceServiceProvider provider )
		{
			return provider.GetIdentifier<TInstance, TValue> ( instance );
		}
		#endregion

		public override void SetInstanceValue ( OverStore.Runtime.Storage.TypedRecord data, TInstance instance, IPersistenceServiceProvider provider )
		{
			if ( IsDbGenerated )
			{
				// For a column named "Id" the name looked up is "new__Id". If the record lacks
				// that name, the instance's identifier is left unchanged.
				string NewIdentifier 
					= "new__"
					+ Column;
				if ( data.ContainsName ( NewIdentifier ) )
				{
					// The conversion uses the current culture, so a string value is parsed by
					// local formatting rules. A value that cannot be converted makes
					// Convert.ChangeType throw.
					var GivenIdentifier 
						= (TValue) Convert.ChangeType ( data.GetValue ( NewIdentifier ), typeof ( TValue ), 
						 		                System.Globalization.CultureInfo.CurrentCulture );
					var ExistingIdentifier
						= provider.GetIdentifier<TInstance, TValue> ( instance );
					// Updating only when the values differ avoids re-keying the instance when the
					// database returns the identifier it already has.
					if ( !Object.Equals ( GivenIdentifier, ExistingIdentifier ) )
					{
						provider.UpdateIdentifier<TInstance, TValue> ( instance, GivenIdentifier );
					}
				}
			}
		}

		#region IMPL - Mapping<TInstance, TValue> - CreateColumn
		public override ColumnBase CreateColumn ()
		{
			// IsDatabaseGenerated copies the same flag that turns on the readback in
			// SetInstanceValue.
			return new Key<TValue>
			{
				AllowNull = false,
				Name = Column,
				ErrorMessage = ErrorMessage,
				IsDatabaseGenerated = IsDbGenerated
			};
		}
		#endregion	
		#region IMPL - IPropertyBase - Callback
		public override bool Callback ( TInstance instance, PersistenceOperation operation, IPersistenceServiceProvider provider )
		{
			// The only time we have to recover Identifier is item is an Insert, in which case
			// the identifier has been already set in SetInstanceValue
			return true;
		}
		#endregion
	}
}
