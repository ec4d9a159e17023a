using System;
using System.Data;

namespace OverStore.Sql.TableSchema
{
    /// <summary>
    /// Describes a table column for SQL generation.
    /// </summary>
    public abstract class ColumnBase
    {
        private string _ResultSetName;
        private bool? _AllowNull;

        public abstract Type ClrType { get; }
        public abstract ColumnType ColumnType { get; }

        public string Name { get; set; }

        /// <summary>
        /// Falls back to Name while unset; assigning null restores that fallback.
        /// </summary>
        public string ResultSetName
        {
            get { return _ResultSetName ?? Name; }
            set { _ResultSetName = value; }
        }

        /// <summary>
        /// Defaults to true for reference types and Nullable types, so int? allows null and int
        /// does not.
        /// </summary>
        public bool AllowNull
        {
            get
            {
                if (!_AllowNull.HasValue)
                    _AllowNull = ClrType.IsClass || (ClrType.IsGenericType && ClrType.GetGenericTypeDefinition() == typeof(Nullable<>));
                return _AllowNull.Value;
            }
            set { _AllowNull = value; }
        }

        /// <summary>
        /// Database type used instead of the one the SQL formatting derives from ClrType.
        /// </summary>
        public DbType? OverrideDatabaseType { get; set; }

        /// <summary>
        /// Message reported when the column's value is missing or disallowed null.
        /// </summary>
        public string ErrorMessage { get; set; }

        public bool SkipOnInsert { get; set; }
        public bool SkipOnUpdate { get; set; }
    }
}
