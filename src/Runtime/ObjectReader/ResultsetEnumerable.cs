/*
 * A reusable enumerable over items read by running a command against storage. The constructor only
 * stores the command, parameters, identifier provider, registry and construction flag, and reads
 * nothing from storage. Each GetEnumerator call creates a new ResultsetEnumerator from those
 * stored values, so enumerating twice creates two separate enumerators.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using OverStore.Runtime.IdentifierProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.ObjectReader
{
    public class ResultsetEnumerable<TItem, TIdentifier> : IEnumerable<TItem> where TItem : class
    {
        public ResultsetEnumerable(ICommand readCommand, IDataStorage storage, IRecord parameters,
            IIdentifierProvider<TIdentifier> identifierProvider, bool useResultsetForConstruction,
            IRegistry<TItem, TIdentifier> registry)
        {
            // Null arguments are checked only by Debug.Assert, which is removed from release
            // builds, so callers must pass non-null values.
            Debug.Assert(readCommand != null, "Read Command is null");
            Debug.Assert(parameters != null, "Parameters is null");
            Debug.Assert(identifierProvider != null, "Identifier Provider is null.");
            Debug.Assert(registry != null, "Registry is null");
            Debug.Assert(storage != null, "Storage is null.");

            this.ReadCommand = readCommand;
            this.Parameters = parameters;
            this.IdentifierProvider = identifierProvider;
            this.Registry = registry;
            this.UseResultsetForConstruction = useResultsetForConstruction;
            this.Storage = storage;
        }

        private readonly ICommand ReadCommand;
        private readonly IDataStorage Storage;
        private readonly IIdentifierProvider<TIdentifier> IdentifierProvider;
        private readonly IRecord Parameters;
        /// <summary>
        /// Passed unchanged to every enumerator this object creates.
        /// </summary>
        private readonly bool UseResultsetForConstruction;

        private readonly IRegistry<TItem, TIdentifier> Registry;

        #region IEnumerable<TItem> Members

        public IEnumerator<TItem> GetEnumerator()
        {
            return new ResultsetEnumerator<TItem, TIdentifier>(ReadCommand, this.Storage, Parameters, IdentifierProvider, UseResultsetForConstruction, Registry);
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic path calls the generic GetEnumerator, so both return the same enumerator
        /// type.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
