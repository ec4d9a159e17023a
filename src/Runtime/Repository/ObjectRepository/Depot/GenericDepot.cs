/*
 * Keeps a two-way identity map between TInstance objects and their identifiers. _IdentityMap finds
 * an instance by identifier using the supplied comparer. _KeyMap finds an identifier by instance
 * using reference equality, so two equal but distinct objects are tracked separately. Methods that
 * register, re-key or remove an instance update both maps. The generator supplies identifiers for
 * instances that arrive without one. Apply-delegate failures are rewrapped as
 * PersistingRuntimeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Exceptions;
using System.Globalization;
using System.Diagnostics;
using OverStore.Runtime.Repository.ObjectRepository.Depot.IdentifierGenerator;


namespace OverStore.Runtime.Repository.ObjectRepository.Depot
{
	public sealed class GenericDepot<TInstance, TIdentifier> : Depot<TInstance, TIdentifier>
		where TInstance: class
	{
		#region HAS - Apply Identifier function
		readonly Action<TInstance, TIdentifier> _ApplyIdentifier;
		#endregion
		#region HAS - Create Instance function
		readonly Func<TInstance> _CreateInstance;
		#endregion
		#region HAS - Identity Map
		readonly Dictionary<TIdentifier, TInstance> _IdentityMap;
		#endregion
		#region HAS - Key Map
		/// <summary>
		/// Reference equality means a type's own Equals override cannot merge two instances into
		/// one entry.
		/// </summary>
		readonly Dictionary<TInstance, TIdentifier> _KeyMap = new Dictionary<TInstance, TIdentifier> ( ReferenceEqualityComparer<TInstance>.Instance );
		#endregion
		#region HAS - Identifier Generator
		readonly IdentifierGenerator<TInstance, TIdentifier> _IdentifierGenerator;
		#endregion

		#region CTOR
		public GenericDepot ( Action<TInstance, TIdentifier> applyIdentifier,
		                      Func<TInstance> createInstance,
		                      IEqualityComparer<TIdentifier> identifierEqualityComparer,
		                      IdentifierGenerator<TInstance, TIdentifier> identifierGenerator )
		{
			if ( object.ReferenceEquals ( applyIdentifier, null ) )
				throw new ArgumentNullException ( "applyIdentifier" );

			_ApplyIdentifier = applyIdentifier;
			
			if ( object.ReferenceEquals ( createInstance, null ) )
				throw new ArgumentNullException ( "createInstance" );
			
			_CreateInstance = createInstance;
			
			if ( object.ReferenceEquals ( identifierEqualityComparer, null ) )
				throw new ArgumentNullException ( "identifierEqualityComparer" );

			// The supplied comparer decides when two identifiers are the same key. For example, a
			// case-insensitive string comparer would make "A" and "a" refer to one instance.
			_IdentityMap = new Dictionary<TIdentifier, TInstance> ( identifierEqualityComparer );
			
			if ( object.ReferenceEquals ( identifierGenerator, null ) )
				throw new ArgumentNullException ( "identifierGenerator" );

			_IdentifierGenerator = identifierGenerator;
		}
		#endregion

		#region IMPL - IDepotBase<TInstance, TIdentifier> - GetObjectIdentifier
		public override TIdentifier GetObjectIdentifier ( TInstance instance )
		{
			TIdentifier tentativeIdentifier;

			// An unregistered instance is registered on first request with a freshly generated
			// identifier; a generated duplicate makes the identity map add throw before the key
			// map is written.
			if ( _KeyMap.TryGetValue ( instance, out tentativeIdentifier ) )
			{
				return tentativeIdentifier;
			}
			else
			{
				// Unlike PutInstanceIfNotExist, this path does not write the generated identifier
				// into the instance through the apply delegate; only the maps record it.
				TIdentifier identifier = _IdentifierGenerator.NextIdentifier ( instance );
				_IdentityMap.Add ( identifier, instance );
				_KeyMap.Add ( instance, identifier );
				return identifier;
			}
		}
		#endregion
		#region IMPL - IDepotBase<TInstance, TIdentifier> - UpdateIdentifier
		public override void UpdateIdentifier ( TInstance instance, TIdentifier newIdentifier )
		{
			TIdentifier tentativeIdentifier;

			// For a registered instance, the entry under its old identifier must still point to
			// this very object. Otherwise the maps disagree, and
			// IdentityReferenceIntegrityException is thrown before anything changes.
			if ( _KeyMap.TryGetValue ( instance, out tentativeIdentifier ) )
			{
				TInstance candidateInstance = _IdentityMap [ tentativeIdentifier ];

				if ( !object.ReferenceEquals ( candidateInstance, instance ) )
					throw new IdentityReferenceIntegrityException ( candidateInstance, instance );

				_IdentityMap.Remove ( tentativeIdentifier );
			}

			// Removing a key that is absent has no effect, so an instance that was never
			// registered is simply registered under the new identifier.
			_KeyMap.Remove ( instance );

			if ( !object.ReferenceEquals ( _ApplyIdentifier, null ) )
			{
				try
				{
					// If the delegate throws, the exception is rewrapped and neither map receives
					// the new identifier.
					_ApplyIdentifier.Invoke ( instance, newIdentifier );
				}
				catch ( Exception Error )
				{
					throw new PersistingRuntimeException (
						String.Format ( CultureInfo.InvariantCulture,
						                "Depot error: updating identifier to instance of type {0} failed.",
						                typeof ( TInstance ) ),
						Error );
				}
			}

			_IdentityMap.Add ( newIdentifier, instance );
			_KeyMap.Add ( instance, newIdentifier );
		}
		#endregion
		#region IMPL - IDepotBase<TInstance, TIdentifier> - PutInstanceIfNotExist
		public override bool PutInstanceIfNotExist ( TInstance instance )
		{
			// Returns false without generating anything when the instance is already registered,
			// so repeated calls do nothing.
			if ( _KeyMap.ContainsKey ( instance ) )
				return false;
			else
			{
				TIdentifier identifier = _IdentifierGenerator.NextIdentifier ( instance );

				// A generated identifier that is already in use is reported as an integrity error
				// naming the existing instance. This check happens before the delegate touches the
				// new instance.
				if ( _IdentityMap.ContainsKey ( identifier ) )
				{
					TInstance candidateInstance = _IdentityMap [ identifier ];
					throw new IdentityReferenceIntegrityException ( candidateInstance, instance );
				}

				if ( !object.ReferenceEquals ( _ApplyIdentifier, null ) )
				{
					try
					{
						_ApplyIdentifier.Invoke ( instance, identifier );
					}
					catch ( Exception Error )
					{
						throw new PersistingRuntimeException ( 
							String.Format ( CultureInfo.InvariantCulture,
							                "Depot Error: applying identifier to the instance of type {0} failed.",
							                typeof ( TInstance ) ),
							Error );
					}
				}

				_KeyMap.Add ( instance, identifier );
				_IdentityMap.Add ( identifier, instance );

				return true;
			}
		}
		#endregion
		
		#region IMPL - IDepotIdentifierMap<TInstance, TIdentifier> - GetOrCreate
		public override TInstance GetOrCreate ( TIdentifier identifier, out bool created )
		{
			TInstance Candidate;

			// Example: with identifier 5 unknown, created becomes true, and a fresh instance keyed
			// 5 is built and registered. A second call with 5 returns that same object with
			// created false.
			created = !_IdentityMap.TryGetValue ( identifier, out Candidate );

			if ( created )
				return CreateInstanceWithIdentifier ( identifier );
			else
				return Candidate;
		}
		#endregion

		#region IMPL - Depot / IRegistry - RemoveObject
		public override void RemoveObject ( TInstance instance )
		{
			TIdentifier identifier;

			if ( _KeyMap.TryGetValue ( instance, out identifier ) )
				_IdentityMap.Remove ( identifier );

			_KeyMap.Remove ( instance );
		}
		#endregion
		#region IMPL - Depot / IRegistry - RegisteredInstances
		public override IEnumerable<TInstance> RegisteredObjects ()
		{
			// Returns a new list, so callers can iterate it while the depot adds or removes
			// entries.
			return _IdentityMap.Values.ToList ();
		}
		#endregion
		#region IMPL - Depot - IsInstanceRegistered
		public override bool IsInstanceRegistered ( TInstance instance )
		{
			Debug.Assert ( !object.ReferenceEquals ( instance, null ),
			               "Check null instance whether it is registered." );

			return _KeyMap.ContainsKey ( instance );
		}
		#endregion

		#region IMPL - Create instance
		private TInstance CreateInstanceWithIdentifier ( TIdentifier identifier )
		{
			TInstance candidate = default ( TInstance );
			
			try
			{
				// The factory and the apply delegate run inside one try, so a failure in either is
				// reported with the same apply-identifier message.
				candidate = _CreateInstance.Invoke ();
				_ApplyIdentifier.Invoke ( candidate, identifier );
			}
			catch ( Exception Error )
			{
				throw new PersistingRuntimeException (
					String.Format ( CultureInfo.InvariantCulture,
					                "Depot Error: applying identifier to the instance of type {0} failed.",
					                typeof ( TInstance ) ),
					Error );
			}
	
			// Add throws if the identifier is already mapped. GetOrCreate calls this only after
			// finding the identifier absent.
			_IdentityMap.Add ( identifier, candidate );
			_KeyMap.Add ( candidate, identifier );

			return candidate;
		}
		#endregion
	}
}
