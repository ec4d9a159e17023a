using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace OverStore.Sql.TableSchema {
    /// <summary>
    /// Class describing the structure of an underlying database table.
    /// </summary>
    [SuppressMessage("ReSharper", "CSharpWarnings::CS1591", Justification = "Ignore property XML comments.")]
    public sealed class Table {
        private string _name;
        private IEnumerable<ColumnBase> _columns;
        private string _typeDiscriminatorColumnName;
        private string _typeId;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Table() {
            // Starts empty so that Columns reads as an empty sequence, not null, before any column
            // is added.
            Columns = new System.Collections.ObjectModel.Collection<ColumnBase>();
        }

        public string Name {
            get => _name;
            set => _name = value;
        }

        public IEnumerable<ColumnBase> Columns {
            get => _columns;
            set => _columns = value;
        }

        /// <summary>
        /// Together with TypeId, this marks which kind of record a row holds when one table stores
        /// several kinds.
        /// </summary>
        public string TypeDiscriminatorColumnName {
            get => _typeDiscriminatorColumnName;
            set => _typeDiscriminatorColumnName = value;
        }

        public string TypeId {
            get => _typeId;
            set => _typeId = value;
        }

        /// <summary>
        /// Returns this table so that calls can be chained.
        /// </summary>
        public Table WithColumn(ColumnBase column) {
            if (ReferenceEquals(column, null)) throw new ArgumentNullException("column");
            // Builds a new list rather than adding in place, so a sequence read from Columns
            // earlier, or assigned by a caller, is left unchanged and will not show this column. A
            // null Columns counts as empty. Names are not compared, so a repeated name adds a
            // second column.
            Columns = (Columns ?? Enumerable.Empty<ColumnBase>()).Concat(new[] { column }).ToList();
            return this;
        }

        /// <summary>
        /// Creates a <see cref="Key{T}"/> that is <see cref="Key.AllowNull"/> = false.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <typeparam name="T">Column data type.</typeparam>
        /// <returns>Builder.</returns>
        /// <exception cref="ArgumentNullException">Name is null , or empty.</exception>
        public Table Key<T>(string name) {
            // An empty name is rejected as well as null; both throw ArgumentNullException.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            return WithColumn(new Key<T> {
                AllowNull = false,
                Name = name
            });
        }

        /// <summary>
        /// Creates a <see cref="Key{T}"/> that is <see cref="Key.AllowNull"/> = false, and
        /// <see cref="Key.IsDatabaseGenerated"/> = true, left out of the insert.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <typeparam name="T">DB-Gen key data type.</typeparam>
        /// <returns>Builder.</returns>
        /// <exception cref="ArgumentNullException">Name is null , or empty.</exception>
        public Table DbGeneratedKey<T>(string name) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            return WithColumn(new Key<T> {
                AllowNull = false,
                Name = name,
                IsDatabaseGenerated = true,
                SkipOnInsert = true
            });
        }

        /// <summary>
        /// Creates a <see cref="Column{T}"/> that is <see cref="Column.AllowNull"/> = true.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <typeparam name="T">Column data type.</typeparam>
        /// <returns>Builder.</returns>
        /// <exception cref="ArgumentNullException">Name is null , or empty.</exception>
        public Table NullableColumn<T>(string name) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            return WithColumn(new Column<T> {
                Name = name,
                AllowNull = true
            });
        }

        /// <summary>
        /// Creates a <see cref="Column{T}"/> with the column type's default nullability.
        /// </summary>
        /// <param name="name">Column name.</param>
        /// <typeparam name="T">Column data type.</typeparam>
        /// <returns>Builder.</returns>
        /// <exception cref="ArgumentNullException">Name is null , or empty.</exception>
        public Table Column<T>(string name) {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            // AllowNull is left unset, so the column keeps whatever default Column<T> gives it.
            return WithColumn(new Column<T> { Name = name });
        }
    }
}
