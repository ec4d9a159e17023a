/*
 * Turns the rows of a storage command into TItem instances lazily. The first MoveNext runs the
 * command through the data storage and keeps the row enumerator. Each read of Current derives an
 * identifier from the current row and asks the persistence service provider for the matching
 * instance, optionally handing it the row as well. Failures raised as PersistingRuntimeException
 * are rewrapped as PersistenceOperationFailedException naming TItem. Equality and hashing compare
 * the reader, command, storage, identifier provider and parameters by reference, and the
 * construction flag by value.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.Storage;
using System.Globalization;
using OverStore.Exceptions;
using OverStore.Runtime.Logger;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.Reader
{
	public sealed class ResultSetEnumerator<TItem, TIdentifier> : IEnumerator<TItem>, IEquatable<ResultSetEnumerator<TItem, TIdentifier>> where TItem : class
	{
		#region HAS - ResultSet
		readonly ICommand ReadCommand;
		#endregion
		#region HAS - Data Storage
		readonly IDataStorage DataStorage;
		#endregion
		#region HAS - Identifier Provider
		readonly IIdentifierProvider<TIdentifier> IdentifierProvider;
		#endregion
		#region HAS - Parameters
		readonly IRecord Parameters;
		#endregion
		#region HAS - Use ResultSet For Construction
		readonly bool UseResultsetForConstruction;
		#endregion
		#region HAS - Provider
		readonly IPersistenceServiceProvider Provider;
		#endregion
		#region HAS - Logger
		readonly ILogger Logger;
		#endregion

		#region HAS - ToEnumerate
		/// <summary>
		/// This stays null until the first MoveNext. Current, Reset and Dispose all branch on it to
		/// tell a started enumerator from an unstarted one.
		/// </summary>
		IEnumerator<TypedRecord> _Reader;
		#endregion

		#region CTOR
		/// <summary>
		/// The constructor only stores its arguments; no storage access happens until MoveNext.
		/// </summary>
		public ResultSetEnumerator ( ICommand readCommand,
		                            IDataStorage storage,
		                            IRecord parameters,
		                            IIdentifierProvider<TIdentifier> identifierProvider,
		                            ILogger logger,
		                            bool useResultSetForConstruction,
		                            IPersistenceServiceProvider provider )
		{
			System.Diagnostics.Debug.Assert ( readCommand != null, "Read Command is null" );
			System.Diagnostics.Debug.Assert ( parameters != null, "Parameters is null" );
			System.Diagnostics.Debug.Assert ( identifierProvider != null, "Identifier provider is null or empty" );
			System.Diagnostics.Debug.Assert ( provider != null, "Provider is null" );
			System.Diagnostics.Debug.Assert ( storage != null, "Data Storage is null." );

			ReadCommand = readCommand;
			DataStorage = storage;
			Parameters = parameters;
			IdentifierProvider = identifierProvider;
			UseResultsetForConstruction = useResultSetForConstruction;
			Provider = provider;
			Logger = logger;
			_Reader = null;
		}
		#endregion

		#region IMPL - IEnumerator<TItem> - Current
		public TItem Current
		{
			get
			{
				// Reading Current before the first MoveNext throws, which matches the usual
				// enumerator contract.
				if ( object.ReferenceEquals ( _Reader, null ) )
					throw new InvalidOperationException ( "The enumerator is positioned before the first element." );

				try
				{
					// Current is not cached. Every read recomputes the identifier and repeats the
					// provider lookup, so two reads at the same position each call into the
					// provider.
					var CurrentSurrogate = IdentifierProvider.GetIdentifier ( _Reader.Current );
					// With the flag set, the provider receives the row data along with the
					// identifier.
					if ( UseResultsetForConstruction )
						return ( Provider.GetInstance<TItem, TIdentifier> ( CurrentSurrogate, _Reader.Current ) );
					else
						return ( Provider.GetInstance<TItem, TIdentifier> ( CurrentSurrogate ) );
				}
				catch ( PersistingRuntimeException ore )
				{
					// Only PersistingRuntimeException is rewrapped. Any other exception from the
					// identifier provider or the provider passes through unchanged.
					throw new PersistenceOperationFailedException (
						String.Format ( CultureInfo.InvariantCulture,
						                "Object Reader error: accessing current item of object reader for instance of type {0} failed.",
						                typeof ( TItem ) ),
						ore );
				}
			}
		}
		#endregion
		#region IMPL - IEnumerator - Current
		Object System.Collections.IEnumerator.Current
		{
			get { return Current; }
		}
		#endregion
		#region IMPL - IEquatable<ResultSetEnumerator<TItem, TIdentifier>> - Equals
		public bool Equals ( ResultSetEnumerator<TItem, TIdentifier> other )
		{
			// Equality is by reference to the same reader, command, storage, provider and
			// parameters; Logger and Provider are not compared. Nothing equals null.
			if ( Object.ReferenceEquals ( other, null ) )
				return false;
			return 
				Object.ReferenceEquals ( _Reader, other._Reader ) &&
				Object.ReferenceEquals ( ReadCommand, other.ReadCommand ) &&
				Object.ReferenceEquals ( DataStorage, other.DataStorage ) &&
				Object.ReferenceEquals ( IdentifierProvider, other.IdentifierProvider ) &&
				Object.ReferenceEquals ( Parameters, other.Parameters ) &&
				UseResultsetForConstruction == other.UseResultsetForConstruction;
		}
		#endregion
		#region IMPL ==
		public static bool operator == ( ResultSetEnumerator<TItem, TIdentifier> left, ResultSetEnumerator<TItem, TIdentifier> right )
		{
			// Two nulls are equal; a null left operand equals only a null right one.
			if ( Object.ReferenceEquals ( left, null ) )
				return Object.ReferenceEquals ( right, null );
			return left.Equals ( right );
		}
		#endregion
		#region IMPL !=
		public static bool operator != ( ResultSetEnumerator<TItem, TIdentifier> left, ResultSetEnumerator<TItem, TIdentifier> right )
		{
			// Defined through ==, so it handles nulls the same way.
			return ! ( left == right );
		}
		#endregion

		#region IMPL - IDisposable - Dispose
		public void Dispose ()
		{
			// Disposing releases the storage row enumerator. Before the first MoveNext there is
			// nothing to dispose.
			if ( !Object.ReferenceEquals ( _Reader, null ) )
				_Reader.Dispose ();
		}
		#endregion

		#region IMPL - IEnumerator - MoveNext
		public bool MoveNext ()
		{
			try
			{
				// The command runs here, not in the constructor, so creating an enumerator costs
				// no storage access until iteration begins.
				if ( Object.ReferenceEquals ( _Reader, null ) )
				{
					_Reader = DataStorage.ReadAll ( ReadCommand, Parameters ).GetEnumerator ();
				}
				// Returns false once the rows are exhausted, and on the first call for an empty
				// result.
				return ( _Reader.MoveNext () );
			}
			catch ( PersistingRuntimeException ore )
			{
				throw new PersistenceOperationFailedException (
					String.Format ( CultureInfo.InvariantCulture,
					                "Object Reader error: reading next instance of type {0} failed.",
					                typeof ( TItem ) ),
					ore );
			}
		}
		#endregion

		#region IMPL - IEnumerator - Reset
		public void Reset ()
		{
			try
			{
				// Before the first MoveNext there is no reader, so there is nothing to reset.
				if ( !Object.ReferenceEquals ( _Reader, null ) )
					_Reader.Reset ();
			}
			catch ( PersistingRuntimeException ore )
			{
				throw new PersistenceOperationFailedException (
					String.Format ( CultureInfo.InvariantCulture,
					                "Object Reader error: resetting object reader of instances of type {0} failed.",
					                typeof ( TItem ) ),
					ore );
			}
		}
		#endregion

		#region IMPL - Object - Equals
		public override bool Equals ( object obj )
		{
			if ( Object.ReferenceEquals ( obj, null ) )
				return false;
			// The runtime type must match exactly. Because the class is sealed, this rejects other
			// generic instantiations without turning away any subclass.
			if ( !Object.ReferenceEquals ( obj.GetType (), typeof ( ResultSetEnumerator<TItem, TIdentifier> ) ) )
				return false;
			return Equals ( ( ResultSetEnumerator<TItem, TIdentifier> ) obj );
		}
		#endregion
		#region IMPL - Object - GetHashCode
		public override int GetHashCode ()
		{
			// Sums the component hashes. This agrees with Equals, because equal enumerators share
			// the same references and flag. The sum may overflow, which wraps around in the
			// default unchecked context.
			return 
				( Object.ReferenceEquals ( _Reader, null ) ? 0 : _Reader.GetHashCode () ) +
				ReadCommand.GetHashCode () +
				DataStorage.GetHashCode () +
				IdentifierProvider.GetHashCode () +
				Parameters.GetHashCode () +
				( UseResultsetForConstruction ? 1 : 0 );
		}
		#endregion
	}
}
