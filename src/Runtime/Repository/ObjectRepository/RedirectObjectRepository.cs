/*
 * Presents a registry for TInstance whose instance-level operations are forwarded to the
 * persistence service provider under a more specific type pair, TRedirectToInstance and
 * TRedirectToIdentifier. Each forwarding method casts its instance or identifier down to the
 * redirect types before calling the provider, and casts any result back up. Passing an instance
 * that is not a TRedirectToInstance therefore throws InvalidCastException. Type and SaveAll are
 * answered locally, and the only state kept is the provider.
 */
using System;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.ObjectRepository
{
	public class RedirectObjectRepository<TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>
		: Registry<TInstance, TIdentifier>
		where TInstance: class
		where TRedirectToInstance : class, TInstance
		where TRedirectToIdentifier : TIdentifier
	{
		#region HAS - Provider
		private readonly IPersistenceServiceProvider _Provider;
		#endregion

		#region CTOR
		public RedirectObjectRepository ( IPersistenceServiceProvider provider )
		{
			if ( Object.ReferenceEquals ( provider, null ) )
				throw new ArgumentNullException ( "provider" );

			_Provider = provider;
		}
		#endregion

		#region OVERRIDE - GetIdentifier
		public override TIdentifier GetIdentifier ( TInstance instance )
		{
			// The result is a TRedirectToIdentifier, which the constraint makes a TIdentifier, so
			// the outer cast succeeds.
			return ( TIdentifier ) _Provider.GetIdentifier<TRedirectToInstance, TRedirectToIdentifier> ( ( TRedirectToInstance ) instance );
		}
		#endregion
		#region OVERRIDE - UpdateIdentifier
		public override void UpdateIdentifier ( TInstance instance, TIdentifier newIdentifier )
		{
			// The new identifier is cast down, so it must be a TRedirectToIdentifier or
			// InvalidCastException is thrown before the provider is called.
			_Provider.UpdateIdentifier<TRedirectToInstance, TRedirectToIdentifier> 
				( ( TRedirectToInstance ) instance,
				  ( TRedirectToIdentifier ) newIdentifier );
		}
		#endregion

		#region OVERRIDE - GetInstance - Identifier
		public override TInstance GetInstance ( TIdentifier identifier )
		{
			return ( TInstance ) ( _Provider.GetInstance<TRedirectToInstance, TRedirectToIdentifier> ( ( TRedirectToIdentifier ) identifier ) );
		}
		#endregion
		#region OVERRIDE - GetInstance - Identifier, Data
		public override TInstance GetInstance ( TIdentifier identifier, TypedRecord data )
		{
			// The row record is passed through unchanged alongside the cast identifier.
			return ( TInstance ) ( _Provider.GetInstance<TRedirectToInstance, TRedirectToIdentifier> ( ( TRedirectToIdentifier ) identifier, data ) );
		}
		#endregion
		#region OVERRIDE - Reload - Instance
		public override void Reload ( TInstance instance )
		{
			_Provider.Reload<TRedirectToInstance> ( ( TRedirectToInstance ) instance );
		}
		#endregion
		#region OVERRIDE - Reload - Instance, Paramter
		public override void Reload<TParameter> ( TInstance instance, TParameter parameter )
		{
			// The parameter is forwarded as is; only the instance is cast.
			_Provider.Reload<TRedirectToInstance, TParameter> ( ( TRedirectToInstance ) instance, parameter );
		}
		#endregion
		#region OVERRIDE - Save - Instance
		public override void Save ( TInstance instance )
		{
			_Provider.Save<TRedirectToInstance> ( ( TRedirectToInstance ) instance );
		}
		#endregion
		#region OVERRIDE - AcceptChanges - Instance
		/// <summary>
		/// Forwards to the provider's AcceptChanges; nothing is saved.
		/// </summary>
		public override void AcceptChanges ( TInstance instance )
		{
			_Provider.AcceptChanges<TRedirectToInstance> ( ( TRedirectToInstance ) instance );
		}
		#endregion
		#region OVERRIDE - Delete - Instance
		/// <summary>
		/// Marks the instance through the provider under the redirect type; nothing is removed
		/// here.
		/// </summary>
		public override void MarkAsDeleted ( TInstance instance )
		{
			_Provider.MarkAsDeleted<TRedirectToInstance> ( ( TRedirectToInstance ) instance );
		}
		#endregion
		#region OVERRIDE - MarkAsDirty - Instance
		public override void MarkAsDirty ( TInstance instance )
		{
			_Provider.MarkAsDirty<TRedirectToInstance> ( ( TRedirectToInstance ) instance );
		}
		#endregion

		#region OVERRIDE - Add - Instance
		public override void Add ( TInstance instance )
		{
			_Provider.Add<TRedirectToInstance> ( ( TRedirectToInstance ) instance );
		}
		#endregion

		#region OVERRIDE - Attach - Instance
		public override TInstance Attach ( TInstance instance )
		{
			// Returns whatever instance the provider's Attach returns, cast to TInstance, rather
			// than the argument itself.
			return ( TInstance ) _Provider.Attach<TRedirectToInstance> ( ( TRedirectToInstance ) instance );
		}
		#endregion

		#region OVERRIDE - Attach - Instance, Paramter
		public override TInstance Attach<TParameter> ( TInstance instance, TParameter parameter )
		{
			return ( TInstance ) _Provider.Attach<TRedirectToInstance, TParameter> ( ( TRedirectToInstance ) instance, parameter );
		}
		#endregion

		#region OVERRIDE - Type
		public override Type Type
		{
			// Reports TInstance, not TRedirectToInstance.
			get { return typeof ( TInstance ); }
		}
		#endregion

		#region OVERRIDE - SaveAll
		/// <summary>
		/// The body is empty, so calling this saves nothing.
		/// </summary>
		public override void SaveAll ()
		{
		}
		#endregion
	}
}
