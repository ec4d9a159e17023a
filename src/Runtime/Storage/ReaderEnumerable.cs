/*
 * Exposes a reader-producing delegate as a sequence of typed records; each GetEnumerator call
 * hands the stored delegate to a new ReaderEnumerator instead of running it here.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace OverStore.Runtime.Storage
{
    public sealed class ReaderEnumerable : IEnumerable<ITypedRecord>
    {
        private Func<IDataReader> _ExecuteReaderFunc;

        public ReaderEnumerable(Func<IDataReader> executeReaderFunc)
        {
            // The assert only runs in debug builds.
            System.Diagnostics.Debug.Assert(executeReaderFunc != null,"Execute reader is null reference.");
            _ExecuteReaderFunc = executeReaderFunc;
        }

        public IEnumerator<ITypedRecord> GetEnumerator()
        {
            // Each call gets its own enumerator sharing the one delegate.
            return new ReaderEnumerator(_ExecuteReaderFunc);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
