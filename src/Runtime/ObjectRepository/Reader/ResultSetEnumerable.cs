/*
 * Represents a deferred query over a storage command. Nothing is read at construction or in
 * GetEnumerator; reading starts on the enumerator's first MoveNext. Each GetEnumerator call checks
 * that the storage is not disposed and returns a new ResultSetEnumerator carrying the same
 * command, parameters, identifier provider, logger, construction flag and provider. As a result,
 * the sequence can be enumerated more than once, and the command runs again each time.
 */
using System;
using System.Collections.Generic;
using OverStore.Runtime.Storage;
using OverStore.Exceptions;
using OverStore.Runtime.Logger;
using OverStore.Runtime.ObjectRepository.IdentifierProvider;
using OverStore.Runtime.PersistenceServiceProvider;
using System.Diagnostics;

namespace OverStore.Runtime.ObjectRepository.Reader
{
	public class ResultSetEnumerable<TItem, TIdentifier> : IEnumerable<TItem> where TItem : class
	{
		#region HAS - ResultSet
		readonly ICommand ReadCommand;
		#endregion
		#region HAS - Data Storage
		readonly IDataStorage Storage;
		#endregion
		#region HAS - Identifier Provider
		readonly IIdentifierProvider<TIdentifier> IdentifierProvider;
		#endregion
		#region HAS - Parameters
		readonly IRecord Parameters;
		#endregion
		#region HAS - Use ResultsetForConstruction
		/// <summary>
		/// When true, the enumerator gives the provider each row along with its identifier. When
		/// false, only the identifier is passed.
		/// </summary>
		readonly bool UseResultsetForConstruction;
		#endregion
		#region HAS - Provider
		readonly IPersistenceServiceProvider Provider;
		#endregion
		#region HAS - Log
		readonly ILogger Logger;
		#endregion

		#region CTOR
		public ResultSetEnumerable ( ICommand readCommand,
		                             IDataStorage storage,
		                             IRecord parameters,
		                             IIdentifierProvider<TIdentifier> identifierProvider,
		                             ILogger logger,
		                             bool useResultSetForConstruction,
		                             IPersistenceServiceProvider provider )
		{
			// These asserts run only in debug builds. The logger is not asserted, so a null logger
			// is accepted.
			System.Diagnostics.Debug.Assert ( readCommand != null, "Read Command is null" );
			System.Diagnostics.Debug.Assert ( parameters != null, "Parameters is null" );
			System.Diagnostics.Debug.Assert ( identifierProvider != null, "Identifier Provider is null." );
			System.Diagnostics.Debug.Assert ( provider != null, "Provider is null" );
			System.Diagnostics.Debug.Assert ( storage != null, "Storage is null." );

			ReadCommand = readCommand;
			Parameters = parameters;
			IdentifierProvider = identifierProvider;
			Provider = provider;
			UseResultsetForConstruction = useResultSetForConstruction;
			this.Storage = storage;
			this.Logger = logger;
		}
		#endregion

		#region IMPL - GetEnumerator - Generic
		public IEnumerator<TItem> GetEnumerator ()
		{
			if ( Storage.Disposed )
				throw new ObjectDisposedException ( "DataStorage", "Opening object reader failed because persistence session was disposed." );

			return new ResultSetEnumerator<TItem, TIdentifier> ( ReadCommand, Storage, Parameters, IdentifierProvider, Logger, UseResultsetForConstruction, Provider );
		}
		#endregion
		#region IMPL - GetEnumerator - NonGeneric
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
		#endregion
	}
}
