/*
 * Builds SQL statement strings for a single Table schema, shaped by SqlFormattingOptions. The
 * private helpers at the top escape table and column names, build parameter placeholders, and
 * build "column = parameter" and "column AS alias" fragments. The public column-selection methods
 * pick primary key, regular, key-plus-row-version or discriminator columns. The statement methods
 * combine those pieces into SELECT, INSERT, UPDATE and DELETE text. Where a key is matched, the
 * parameter comes from the key's OriginalIdentifierName rather than its resultset name.
 * JoinToString and KeyColumns are also used by the table-per-class UNION builder in the other part
 * of this partial class.
 */
namespace OverStore.Configuration.TableSchema
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a set of extension methods that create SQL SELECT statement for table and set of tables
    /// of specified schema. 
    /// </summary>
    public static partial class TableSqlBuilder
    {
        #region Internal routines

        // Just joins one set of string to another.
        private static string JoinToString<T>(
            this IEnumerable<T> source,
            string separator,
            Func<T, string> stringConverter)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // An empty separator is rejected as well as a null one, so every caller must pass real
            // text such as ", " or " AND ".
            if (String.IsNullOrEmpty(separator))
                throw new ArgumentNullException("separator");

            if (stringConverter == null)
                throw new ArgumentNullException("stringConverter");

            // Each element is converted and the results are joined in enumeration order. For
            // example, "a" and "b" with ", " give "a, b", and an empty source gives an empty
            // string.
            return String.Join(separator, source.Select(stringConverter).ToArray());
        }

        // Formats table name using name escape format.
        private static string FormatName(this Table tableSchema, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentException("Invalid table name");

            // With no escape format the raw table name is used. Otherwise the name replaces {0},
            // so a format "[{0}]" turns Orders into [Orders].
            if (String.IsNullOrEmpty(options.NameEscapeFormatString))
                return tableSchema.Name;

            return String.Format(options.NameEscapeFormatString, tableSchema.Name);
        }

        // Formats column name qualified with table name.
        private static string FormatColumn(this Table tableSchema, ColumnBase column, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (column == null)
                throw new ArgumentNullException("column");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentException("Table Name is missing");

            if (String.IsNullOrEmpty(column.Name))
                throw new ArgumentException("Column Name is missing");

            // The column name is escaped with the same format as the table name and then prefixed
            // with the formatted table name, giving for example [Orders].[Id] for the "[{0}]"
            // format.
            string columnName = column.Name;
            if (!String.IsNullOrEmpty(options.NameEscapeFormatString))
                columnName = String.Format(options.NameEscapeFormatString, column.Name);

            return String.Format("{0}.{1}", tableSchema.FormatName(options), columnName);
        }

        // Formats parameter for column.
        private static string FormatParameter(this ColumnBase column, SqlFormattingOptions options)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (options == null)
                throw new ArgumentNullException("options");

            // The placeholder is built from ResultsetName, not Name, so parameter names follow the
            // resultset alias. Unlike FormatName, this applies ParameterEscapeFormatString without
            // checking it for empty.
            return String.Format(options.ParameterEscapeFormatString, column.ResultsetName);
        }

        // Formats comparsion of column with its parameter.
        private static string FormatComparsionWithParameter(this Table table, ColumnBase column, SqlFormattingOptions options)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (column == null)
                throw new ArgumentNullException("column");

            if (options == null)
                throw new ArgumentNullException("options");

            // Produces one SET item of an UPDATE, pairing the table-qualified column with the
            // parameter named after its resultset name.
            return String.Format("{0} = {1}", table.FormatColumn(column, options), column.FormatParameter(options));
        }

        // Formats comparsion of column with parameter containing original identifier for key columns.
        private static string FormatComparsionWithOriginalIdentifier(this Table table, ColumnBase column, SqlFormattingOptions options)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (column == null)
                throw new ArgumentNullException("column");

            if (options == null)
                throw new ArgumentNullException("options");

            // Key columns are compared with the parameter named by OriginalIdentifierName. Every
            // other column, such as a row version, is compared with its resultset name. This way
            // the WHERE clause of SELECT, UPDATE and DELETE uses the key value supplied as the
            // original identifier.
            string parameterName = column.ResultsetName;
            KeyBase key = column as KeyBase;
            if (key != null)
                parameterName = key.OriginalIdentifierName;

            return String.Format("{0} = {1}", table.FormatColumn(column, options), options.ToParameter(parameterName));
        }

        // Formats column selection with resultset alias.
        private static string FormatSelectWithAlias(this Table table, ColumnBase column, SqlFormattingOptions options)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (column == null)
                throw new ArgumentNullException("column");

            if (options == null)
                throw new ArgumentNullException("options");

            // The select item keeps the qualified column and renames it to the escaped resultset
            // name, so the reader sees resultset names rather than table column names.
            return String.Format("{0} AS {1}", table.FormatColumn(column, options), options.Escape(column.ResultsetName));
        }

        // Formats parameter for column; for immutable keys the original identifier is used.
        private static string ToResultsetNameOrOriginalName(this ColumnBase column, SqlFormattingOptions options)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (options == null)
                throw new ArgumentNullException("options");

            // Chooses the INSERT value placeholder. A mutable key uses its resultset name, an
            // immutable key uses its OriginalIdentifierName, and a non-key column uses its
            // resultset name.
            KeyBase key = column as KeyBase;
            if (key != null)
                return key.IsMutable ? options.ToParameter(key.ResultsetName) : options.ToParameter(key.OriginalIdentifierName);

            return options.ToParameter(column.ResultsetName);
        }

        #endregion

        #region Column selection

        /// <summary>
        /// Gets primary key columns of the table.
        /// </summary>
        public static IEnumerable<KeyBase> KeyColumns(this Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // OfType runs before the ColumnType filter, so only KeyBase instances marked
            // PrimaryKey are returned. The result is typed as KeyBase, which the
            // original-identifier and mutability logic relies on.
            return table.Columns.OfType<KeyBase>().Where(c => c.ColumnType == ColumnType.PrimaryKey);
        }

        /// <summary>
        /// Gets regular (non key) columns of the table.
        /// </summary>
        public static IEnumerable<ColumnBase> NonKeyColumns(this Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            return table.Columns.Where(c => c.ColumnType == ColumnType.Regular);
        }

        /// <summary>
        /// Gets primary key and row version columns of the table.
        /// </summary>
        public static IEnumerable<ColumnBase> KeyAndVersionColumns(this Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // Both primary key and row version columns are returned, so the UPDATE and DELETE
            // WHERE clauses built from them also match on the row version.
            return table.Columns.Where(c => c.ColumnType == ColumnType.PrimaryKey || c.ColumnType == ColumnType.RowVersion);
        }

        /// <summary>
        /// Gets columns used as type discriminator of the table.
        /// </summary>
        public static IEnumerable<ColumnBase> TypeDiscriminatorColumns(this Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // Names are compared case-insensitively. A null TypeDiscriminatorColumnName is
            // replaced with an empty string so the comparer always gets a string, and more than
            // one column is returned only if several share the name.
            return table.Columns.Where(c => StringComparer.OrdinalIgnoreCase.Equals(c.Name, table.TypeDiscriminatorColumnName ?? String.Empty));
        }

        #endregion

        #region Statements

        /// <summary>
        /// Creates SELECT statement that returns a single row by primary key.
        /// </summary>
        public static string CreateSelectSingleStatement(this Table tableSchema, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentException("Table Name is missing.");

            // Duplicate select items are removed case-insensitively. The key comparisons are
            // joined with AND, so a two-column key gives "k1 = p1 AND k2 = p2" with
            // original-identifier parameters.
            return String.Format("SELECT {0} FROM {1} WHERE {2}",
                tableSchema.Columns
                    .Select(c => tableSchema.FormatSelectWithAlias(c, options))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .JoinToString(", ", c => c),
                tableSchema.FormatName(options),
                tableSchema.KeyColumns().JoinToString(" AND ", c => tableSchema.FormatComparsionWithOriginalIdentifier(c, options)));
        }

        /// <summary>
        /// Creates SELECT statement that returns all rows of the table.
        /// </summary>
        public static string CreateSelectAllStatement(this Table tableSchema, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentNullException("Table Name is missing.");

            // As in the single-row select, Distinct drops duplicate select items, so a column
            // listed twice in the schema is selected only once.
            return String.Format("SELECT {0} FROM {1}",
                tableSchema.Columns
                    .Select(c => tableSchema.FormatSelectWithAlias(c, options))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .JoinToString(", ", c => c),
                tableSchema.FormatName(options));
        }

        /// <summary>
        /// Creates SELECT statement that returns keys and type discriminators of all rows.
        /// </summary>
        public static string CreateSelectAllKeysStatement(this Table tableSchema, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentNullException("Table Name is missing.");

            // Key columns come first, then discriminator columns. There is no Distinct here, so a
            // column that is both a key and the discriminator is listed twice.
            return String.Format("SELECT {0} FROM {1}",
                tableSchema.KeyColumns().Cast<ColumnBase>()
                    .Concat(tableSchema.TypeDiscriminatorColumns())
                    .JoinToString(", ", c => tableSchema.FormatSelectWithAlias(c, options)),
                tableSchema.FormatName(options));
        }

        /// <summary>
        /// Creates UPDATE statement for a single row.
        /// </summary>
        public static string CreateUpdateStatement(this Table tableSchema, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentException("Table Name is missing");

            // The SET list leaves out columns flagged SkipOnUpdate and includes primary keys only
            // when they are mutable. The WHERE clause matches keys and row versions against their
            // original-identifier or resultset parameters.
            return String.Format("UPDATE {0} SET {1} WHERE {2}",
                tableSchema.FormatName(options),
                tableSchema.Columns
                    .Where(c => !c.SkipOnUpdate)
                    .Where(c => c.ColumnType != ColumnType.PrimaryKey || (c as KeyBase).IsMutable)
                    .JoinToString(", ", c => tableSchema.FormatComparsionWithParameter(c, options)),
                tableSchema.KeyAndVersionColumns().JoinToString(" AND ", c => tableSchema.FormatComparsionWithOriginalIdentifier(c, options)));
        }

        /// <summary>
        /// Creates INSERT statement for a single row.
        /// </summary>
        public static string CreateInsertStatement(this Table tableSchema, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentException("Table name is missing");

            // The column list and the VALUES list use the same SkipOnInsert filter over the same
            // column order, so each name lines up with its placeholder. Changing one filter
            // without the other would misalign them.
            return String.Format("INSERT INTO {0}({1}) VALUES ( {2} )",
                tableSchema.FormatName(options),
                tableSchema.Columns.Where(c => !c.SkipOnInsert).JoinToString(", ", c => options.Escape(c.Name)),
                tableSchema.Columns.Where(c => !c.SkipOnInsert).JoinToString(", ", c => c.ToResultsetNameOrOriginalName(options)));
        }

        /// <summary>
        /// Creates DELETE statement for a single row.
        /// </summary>
        public static string CreateDeleteStatement(this Table tableSchema, SqlFormattingOptions options)
        {
            if (tableSchema == null)
                throw new ArgumentNullException("tableSchema");

            if (options == null)
                throw new ArgumentNullException("options");

            if (String.IsNullOrEmpty(tableSchema.Name))
                throw new ArgumentException("Table name is missing");

            // The WHERE clause is built the same way as in CreateUpdateStatement, so a delete
            // matches the row on its key and row version columns.
            return String.Format("DELETE FROM {0} WHERE {1}",
                tableSchema.FormatName(options),
                tableSchema.KeyAndVersionColumns().JoinToString(" AND ", c => tableSchema.FormatComparsionWithOriginalIdentifier(c, options)));
        }

        #endregion
    }
}
