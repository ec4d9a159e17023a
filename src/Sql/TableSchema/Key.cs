namespace OverStore.Sql.TableSchema
{
    using System;

    /// <summary>
    /// Generic variant for key table column schema element.
    /// </summary>
    /// <typeparam name="T">Reference .NET CLR type of column.</typeparam>
    public class Key<T> : KeyBase
    {
        /// <summary>
        /// Gets a reference type of this database column.
        /// </summary>
        public override Type ClrType
        {
            get { return typeof(T); }
        }
    }
}
