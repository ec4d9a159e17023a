namespace OverStore.Configuration.ObjectRepository
{
    using System;
    using System.Globalization;
    using OverStore.Runtime.ObjectRepository.CallbackManager;
    using OverStore.Runtime.PersistenceServiceProvider;
    using OverStore.Runtime.Storage;
    using OverStore.Sql.TableSchema;

    /// <summary>
    /// Maps a column to a value of the instance.
    /// </summary>
    internal sealed class ScalarMapping<TInstance, TValue> : IMapping<TInstance>
        where TInstance : class
    {
        private readonly string _Column;
        private readonly Func<TInstance, TValue> _GetValue;
        private readonly Action<TInstance, TValue> _SetValue;
        private readonly string _ErrorMessage;
        private readonly bool _AllowNull;

        /// <summary>
        /// A null error message leaves the storage's default message for a missing value.
        /// </summary>
        public ScalarMapping(string column, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue, string errorMessage, bool allowNull)
        {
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

        public object GetInstanceValue(TInstance instance, IRegistry registry)
        {
            return _GetValue(instance);
        }

        /// <summary>
        /// A record without the column leaves the value as it is.
        /// </summary>
        public void SetInstanceValue(TypedRecord data, TInstance instance, IRegistry registry)
        {
            object value;
            if (data.TryGetValue(_Column, out value))
                _SetValue(instance, value == null ? default(TValue) : (TValue)ConvertValue(value));
        }

        public ColumnBase CreateColumn()
        {
            return new Column<TValue> { Name = _Column, AllowNull = _AllowNull, ErrorMessage = _ErrorMessage };
        }

        public int GetInstanceHash(TInstance instance)
        {
            var value = _GetValue(instance);
            return value == null ? 0 : value.GetHashCode();
        }

        public bool Callback(TInstance instance, PersistenceOperation operation, IPersistenceServiceProvider provider)
        {
            return true;
        }

        /// <summary>
        /// Converts a value read from the storage to TValue, for example a 64-bit integer to an
        /// int? property.
        /// </summary>
        internal static object ConvertValue(object value)
        {
            var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
