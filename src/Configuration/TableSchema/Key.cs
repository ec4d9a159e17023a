namespace OverStore.Configuration.TableSchema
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
            // The CLR type comes only from the generic argument, so Key<int> always reports Int32
            // whatever the column holds.
            get { return typeof(T); }
        }
    }
}
