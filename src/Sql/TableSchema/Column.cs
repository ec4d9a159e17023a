using System;

namespace OverStore.Sql.TableSchema
{
    /// <summary>
    /// Regular column whose CLR type is fixed by the generic argument T.
    /// </summary>
    public class Column<T> : ColumnBase
    {
        /// <summary>
        /// Gets the type of column.
        /// </summary>
        public override ColumnType ColumnType
        {
            get { return ColumnType.Regular; }
        }

        /// <summary>
        /// Gets the CLR type of column.
        /// </summary>
        public override Type ClrType
        {
            get { return typeof(T); }
        }
    }
}
