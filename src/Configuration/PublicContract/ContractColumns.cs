/*
 * Describes columns for a public contract schema. Each class stores the CLR type given to its
 * constructor and reports a fixed column kind: regular, row version or primary key. The key class
 * derives from KeyBase and the other two from ColumnBase. Every constructor rejects a null type
 * with ArgumentNullException, so ClrType never returns null.
 */
using System;
using OverStore.Configuration.TableSchema;

namespace OverStore.Configuration.PublicContract
{
    class ContractColumn : ColumnBase
    {
        /// <summary>
        /// Set only by the constructor; ClrType returns it unchanged.
        /// </summary>
        private readonly Type _ClrType;

        public override Type ClrType
        {
            get { return _ClrType; }
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.Regular; }
        }

        public ContractColumn(Type columnType)
        {
            if (columnType == null)
                throw new ArgumentNullException("columnType");

            _ClrType = columnType;
        }
    }

    class ContractRowVersionColumn : ColumnBase
    {
        private readonly Type _ClrType;

        public override Type ClrType
        {
            get { return _ClrType; }
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.RowVersion; }
        }

        public ContractRowVersionColumn(Type columnType)
        {
            if (columnType == null)
                throw new ArgumentNullException("columnType");

            _ClrType = columnType;
        }
    }

    class ContractKeyColumn : KeyBase
    {
        /// <summary>
        /// Assigned only in the constructor, like the readonly fields of the other two columns.
        /// </summary>
        private Type _ClrType;

        public override Type ClrType
        {
            get { return _ClrType; }
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.PrimaryKey; }
        }

        public ContractKeyColumn(Type clrType)
        {
            if (clrType == null)
                throw new ArgumentNullException("clrType");

            _ClrType = clrType;
        }
    }
}
