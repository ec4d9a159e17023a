/*
 * Holds named values for lookup through TryGetValue. Names match case-insensitively in every
 * constructor except the one taking an IDictionary.
 */
using System;
using System.Collections.Generic;

namespace OverStore.Runtime.Storage
{
    /// <summary>
    /// Key/Value pair container with case-insensitive names.
    /// </summary>
    public sealed class DictionaryRecord : IRecord
    {
        private readonly IDictionary<string, object> _Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DictionaryRecord(IEnumerable<KeyValuePair<string, object>> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            // Add throws on a null name and on duplicates, which are judged case-insensitively, so
            // "Id" and "ID" together fail.
            foreach (var keyValuePair in values)
                _Values.Add(keyValuePair.Key, keyValuePair.Value);
        }

        public DictionaryRecord(IDictionary<string, object> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            // Keeps the caller's dictionary by reference, so its comparer decides case sensitivity
            // and later changes to it are visible through this record.
            _Values = source;
        }

        public DictionaryRecord(params KeyValuePair<string, object>[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            foreach (var keyValuePair in values)
                _Values.Add(keyValuePair.Key, keyValuePair.Value);
        }

        public DictionaryRecord(string name, object value)
        {
            // Rejects an empty name as well as a null one; the value itself may be null.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            _Values.Add(name, value);
        }

        #region IRecord Members

        public bool TryGetValue(string name, out object value)
        {
            return _Values.TryGetValue(name, out value);
        }

        #endregion
    }
}
