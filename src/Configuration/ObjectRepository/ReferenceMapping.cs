/*
 * Binds one column to a reference-typed member. On write, the referenced object is turned into its
 * identifier through the registry. On read, the stored identifier is converted to
 * TReferenceIdentifier and resolved back to an object through the same registry. The column it
 * declares has the identifier's type, and its change hash follows which object is referenced
 * rather than that object's contents.
 */
namespace OverStore.Configuration.ObjectRepository
{
    using System;
    using OverStore.Runtime.ObjectRepository.CallbackManager;
    using OverStore.Runtime.PersistenceServiceProvider;
    using OverStore.Runtime.Storage;
    using OverStore.Sql.TableSchema;

    /// <summary>
    /// Maps a column holding the identifier of a referenced instance to the reference itself.
    /// </summary>
    internal sealed class ReferenceMapping<TInstance, TReference, TReferenceIdentifier> : IMapping<TInstance>
        where TInstance : class
        where TReference : class
    {
        private readonly string _Column;
        private readonly Func<TInstance, TReference> _GetValue;
        private readonly Action<TInstance, TReference> _SetValue;
        private readonly string _ErrorMessage;
        private readonly bool _AllowNull;

        public ReferenceMapping(string column, Func<TInstance, TReference> getValue, Action<TInstance, TReference> setValue, string errorMessage, bool allowNull)
        {
            // An empty column name is rejected the same as a null one, while errorMessage may stay
            // null and is passed to the column unchecked.
            if (string.IsNullOrEmpty(column)) throw new ArgumentNullException("column");
            if (ReferenceEquals(getValue, null)) throw new ArgumentNullException("getValue");
            if (ReferenceEquals(setValue, null)) throw new ArgumentNullException("setValue");

            _Column = column;
            _GetValue = getValue;
            _SetValue = setValue;
            _ErrorMessage = errorMessage;
            _AllowNull = allowNull;
        }

        public string Column
        {
            get { return _Column; }
        }

        /// <summary>
        /// A null reference gives null.
        /// </summary>
        public object GetInstanceValue(TInstance instance, IRegistry registry)
        {
            return registry.GetIdentifierOrNull<TReference, TReferenceIdentifier>(_GetValue(instance));
        }

        /// <summary>
        /// A record without the column leaves the reference as it is; a null identifier clears it.
        /// </summary>
        public void SetInstanceValue(TypedRecord data, TInstance instance, IRegistry registry)
        {
            object identifier;
            if (!data.TryGetValue(_Column, out identifier))
                return;
            // The raw value first goes through ScalarMapping's conversion, so a 64-bit 5 read for
            // an int identifier becomes int 5 before the registry lookup; a value that cannot be
            // converted throws from Convert.ChangeType.
            _SetValue(instance, identifier == null
                ? null
                : registry.GetInstance<TReference, TReferenceIdentifier>((TReferenceIdentifier)ScalarMapping<TInstance, TReferenceIdentifier>.ConvertValue(identifier)));
        }

        public ColumnBase CreateColumn()
        {
            // The column gets the identifier's type, since the table stores identifiers and not
            // objects.
            return new Column<TReferenceIdentifier> { Name = _Column, AllowNull = _AllowNull, ErrorMessage = _ErrorMessage };
        }

        /// <summary>
        /// References are compared by identity.
        /// </summary>
        public int GetInstanceHash(TInstance instance)
        {
            var reference = _GetValue(instance);
            // RuntimeHelpers.GetHashCode ignores any overridden GetHashCode, so pointing at
            // another object changes the hash even if the two objects are equal, while edits
            // inside the referenced object leave it unchanged.
            return reference == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(reference);
        }

        public bool Callback(TInstance instance, PersistenceOperation operation, IPersistenceServiceProvider provider)
        {
            // Always true, so this mapping never stops the callback chain that the table
            // configuration adds it to.
            return true;
        }
    }
}
