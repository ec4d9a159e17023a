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
        #region Generation for TableSqlBuilder.cs - OneTablePerClassInheritanse

        /// <summary>
        /// Creates SELECT query that returns a single table row (single row for current type). 
        /// </summary>
        /// <param name="tables">Tables conforming to table per class inheritance.</param>
        /// <param name="discriminatorFieldName">Name of field that used to discriminate persistent type in inheritance tree.</param>
        /// <param name="primaryKeyParameterName">Name of primary key parameter that must be passed for current object.</param>
        /// <param name="options">Formatting options for this feature.</param>
        /// <returns>SQL string with select statement implementing required feature.</returns>
        /// <exception cref="ArgumentNullException">Occurres if any given arguments are null.</exception>
        /// <exception cref="ArgumentException">Occurres if schema check is negative.</exception>
        public static string CreateTablePerClassInheritanseSelectSingle(
            this IEnumerable<Table> tables,
            string discriminatorFieldName,
            string primaryKeyParameterName,
            SqlFormattingOptions options)
        {
            if (tables == null)
                throw new ArgumentNullException("tables");

            if (String.IsNullOrEmpty(discriminatorFieldName))
                throw new ArgumentNullException("discriminatorFieldName");

            if (String.IsNullOrEmpty(primaryKeyParameterName))
                throw new ArgumentNullException("primaryKeyParameterName");

            if (options == null)
                throw new ArgumentNullException("options");

            // Names are trimmed before comparison, so " Id" and "Id" are treated as equal.
            discriminatorFieldName = discriminatorFieldName.Trim();
            primaryKeyParameterName = primaryKeyParameterName.Trim();

            // Preliminary verify an args.
            if (StringComparer.OrdinalIgnoreCase.Equals(discriminatorFieldName, primaryKeyParameterName))
                throw new ArgumentException("Primary key parameter name is equal to discriminator field name.");

            // Check table column names for potential conflicts with discriminator field names and primary key parameters.
            if (tables.SelectMany(t => t.Columns).Select(c => c.Name).Any(n => StringComparer.OrdinalIgnoreCase.Equals(n.Trim(), primaryKeyParameterName)))
                throw new ArgumentException("Primary key name match column name of specified table.");

            // This check is about the discriminator name, although its message speaks of the
            // primary key.
            if (tables.SelectMany(t => t.Columns).Select(c => c.Name).Any(n => StringComparer.OrdinalIgnoreCase.Equals(n.Trim(), discriminatorFieldName)))
                throw new ArgumentException("Primary key name match column name of specified table.");

            // Each table must have a unique type identifier.
            if (tables.Any(t => String.IsNullOrEmpty(t.TypeId)))
                throw new ArgumentException("TypeId is missing for table.");

            // TypeIds are compared case-insensitively, so "A" and "a" count as duplicates.
            if (tables.Select(t => t.TypeId).Distinct(StringComparer.OrdinalIgnoreCase).Count() != tables.Count())
                throw new ArgumentException("TypeId values is not unique.");

            // Also each table must have a primary key.
            if (tables.Any(t => t.KeyColumns().Count() != 1))
                throw new ArgumentException("There is table with missing primary key or composite primary key.");
            
            // Column names are merged case-insensitively across all tables, so every UNION branch
            // yields the same columns in the same order, as UNION requires.
            var distinctColumns = tables.SelectMany(t => t.Columns).Select(c => c.Name).Distinct(StringComparer.OrdinalIgnoreCase);

            // Each table produces a select of all distinct columns, with NULL for columns
            // missing in the table; the selects are joined with UNION.
            IEnumerable<string> selectsCollection =
                 from t in tables
                 let selectFormat = "SELECT {0} FROM {1} WHERE {2}"
                 let subselects =
                    new[] { String.Format("'{0}' AS {1}", t.TypeId, options.Escape(discriminatorFieldName)) }
                    .Concat(
                        from c in distinctColumns
                        select t.Columns.Any(column => StringComparer.OrdinalIgnoreCase.Equals(column.Name, c))
                               ? options.Escape(c) : "NULL AS " + options.Escape(c)
                    )
                 select String.Format(selectFormat,
                                subselects.JoinToString(", ", item => item),
                                options.Escape(t.Name),
                                String.Format("{0} = {1}", options.Escape(t.KeyColumns().First().Name), options.ToParameter(primaryKeyParameterName))
                      );

            // Tables are joined by UNION, which removes duplicate rows; for example, two tables
            // each give one SELECT, and both filter by the same key parameter.
            return selectsCollection.JoinToString("\r\n\tUNION\r\n", s => s);
        }
        #endregion
    }
}
