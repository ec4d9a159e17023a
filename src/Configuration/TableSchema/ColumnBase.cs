/*
 * Abstract base for table column metadata: the CLR and column types, name, result-set name,
 * inferred or set nullability, an optional DbType override, and insert/update skip flags.
 */
using System;
using OverStore.Configuration.Mapping.Elements;
using System.Data;

namespace OverStore.Configuration.TableSchema
{
    public abstract class ColumnBase
    {
        public abstract Type ClrType { get; }
        public abstract ColumnType ColumnType { get; }

        public string Name { get; set; }
        /// <summary>
        /// Falls back to Name until set; assigning null restores that fallback.
        /// </summary>
        public string ResultsetName { get { return _ResultsetName ?? Name; } set { _ResultsetName = value; } }

        private string _ResultsetName;

        public bool AllowNull
        {
            get
            {
                // Inferred once on first read unless already set: reference types and Nullable<T>
                // allow null, so int? gives true and int false.
                if (!_AllowNull.HasValue)
                    _AllowNull = ClrType.IsClass || (ClrType.IsGenericType && ClrType.GetGenericTypeDefinition() == typeof(Nullable<>));
                return _AllowNull ?? false;
            }
            set
            {
                _AllowNull = value;
            }
        }

        private bool? _AllowNull;

        public DbType? OverrideDbType { get; set; }

        public bool SkipOnInsert { get; set; }
        public bool SkipOnUpdate { get; set; }
    }
}
