using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace OverStore.Sql
{
    /// <summary>
    /// Responsible for defining the format used to isolate all database specific format of the SQL code.
    /// </summary>
    public abstract class SqlFormatting
    {
        /// <summary>
        /// Define the default conversion type between database types.
        /// </summary>
        public static readonly IDictionary<Type, DbType> DefaultConversionTable;

        /// <summary>
        /// Built once per process and shared by every formatting. The field is declared readonly,
        /// but the dictionary itself stays mutable, so any changes to it affect all formats.
        /// </summary>
        static SqlFormatting()
        {
            var conversionTable = new Dictionary<Type, DbType>();
            conversionTable.Add(typeof(byte[]), DbType.Binary);
            conversionTable.Add(typeof(byte), DbType.Byte);
            // A char maps to String, because DbType has no single-character type, so a char is
            // stored as a one-character string.
            conversionTable.Add(typeof(char), DbType.String);
            // Only the types listed here are supported. Any other type, for example TimeSpan or
            // DateTimeOffset, makes ToDatabaseType throw.
            conversionTable.Add(typeof(bool), DbType.Boolean);
            conversionTable.Add(typeof(DateTime), DbType.DateTime);
            conversionTable.Add(typeof(decimal), DbType.Decimal);
            conversionTable.Add(typeof(double), DbType.Double);
            conversionTable.Add(typeof(Guid), DbType.Guid);
            conversionTable.Add(typeof(short), DbType.Int16);
            conversionTable.Add(typeof(int), DbType.Int32);
            conversionTable.Add(typeof(long), DbType.Int64);
            conversionTable.Add(typeof(sbyte), DbType.SByte);
            conversionTable.Add(typeof(float), DbType.Single);
            conversionTable.Add(typeof(string), DbType.String);
            conversionTable.Add(typeof(ushort), DbType.UInt16);
            conversionTable.Add(typeof(uint), DbType.UInt32);
            conversionTable.Add(typeof(ulong), DbType.UInt64);
            DefaultConversionTable = conversionTable;
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports identifier generation.
        /// </summary>
        public abstract bool SupportsIdentifierGeneration { get; }


        /// <summary>
        /// Generates the sql to be used to extract the identifier that was generated.
        /// </summary>
        /// <param name="tableName">The name of the table which the last insert was been performed. </param>
        /// <param name="identifierAlias">The alias used to extract key.</param>
        /// <returns>The sql used to extract the identifier that was generated</returns>
        public abstract string LastIdentifierOfTable(string tableName, string identifierAlias);

        /// <summary>
        /// Table the specified schema.
        /// </summary>
        /// <param name="schema">The schema. </param>
        /// <param name="tableName">The table name. </param>
        /// <returns>The element formatted as table.</returns>
        public abstract string Table(string schema, string tableName);

        /// <summary>
        /// Columns the specified element formatted as table or alias.
        /// </summary>
        /// <param name="formattedTableOrAlias">The element formatted as table or alias.</param>
        /// <param name="column">The column.</param>
        /// <returns>The formatted column.</returns>
        public abstract string Column(string formattedTableOrAlias, string column);

        /// <summary>
        /// Columns the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The formatted column.</returns>
        public abstract string Column(string column);

        /// <summary>
        /// Returns the formatted parameter name. 
        /// </summary>
        /// <param name="parameterName">The parameter name. </param>
        /// <returns>The formatted parameter name.</returns>
        public abstract string Parameter(string parameterName);

        /// <summary>
        /// Indicate whether the datasource supports or not executions in batches.
        /// </summary>
        public virtual bool SupportsCompositeCommands
        {
            // Defaults assume a full-featured engine, and formats for more limited engines
            // override them.
            get { return true; }
        }

        /// <summary>
        /// Indicate whether the datasource supports or not schemas for tables.
        /// </summary>
        public virtual bool SupportSqlSchemas
        {
            get { return true; }
        }

        /// <summary>
        /// Indicate whether the datasource supports or not named parameter.
        /// </summary>
        public virtual bool SupportsNamedParameters
        {
            get { return true; }
        }

        /// <summary>
        /// Convert a CLR Type to <see cref="DbType"/>.
        /// </summary>
        /// <param name="type">The CLR type.</param>
        /// <returns>The <see cref="DbType"/> that corresponding to the specified type.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="type"/> is null.</exception>
        /// <exception cref="ArgumentException">type cannot be converted to a <see cref="DbType"/>.</exception>
        public virtual DbType ToDatabaseType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            Type underlyingType = type;
            // Nullable types are unwrapped first and enums second, so a nullable enum also works.
            // For example, int? becomes int and maps to Int32, and an enum based on byte maps to
            // Byte.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                underlyingType = type.GetGenericArguments()[0];
            if (underlyingType.IsEnum)
                underlyingType = Enum.GetUnderlyingType(underlyingType);

            DbType result;
            if (DefaultConversionTable.TryGetValue(underlyingType, out result))
                return result;

            // The message names the unwrapped type, so an unmapped enum reports its underlying
            // type rather than the enum's name.
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Type {0} has no corresponding DbType.", underlyingType));
        }
    }
}
