/*
 * Builds SQL text for reading and writing the rows of one table described by a Table schema, plus
 * a UNION query over several tables that each have one key column. The public builders check their
 * arguments and choose column subsets by ColumnType through small filter extensions. Private
 * helpers then render each column, and every table, column and parameter name is passed to the
 * SqlFormatting instance for its final form. Each statement is built left to right in a
 * StringBuilder, and JoinStringsToBuffer writes separator-joined column lists straight into that
 * buffer. The class holds no state; each call works only from its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using OverStore.Sql.TableSchema;

namespace OverStore.Sql {

	/// <summary>
	/// Extension methods on Table and on column sequences. The private helpers below the public
	/// builders check their own arguments again.
	/// </summary>
	public static class TableSqlBuilder {

		/// <summary>
		///  Gets primary keys columns
		/// </summary>
		/// <param name="table">The table</param>
		public static IEnumerable<KeyBase> KeyColumns(this Table table) {
			if (table == null) throw new ArgumentNullException("table");
			// A column is returned only if it is both a KeyBase instance and typed PrimaryKey, so
			// a PrimaryKey column of another class is skipped.
			return table.Columns.OfType<KeyBase>().Where (c => c.ColumnType == ColumnType.PrimaryKey);
		}

		/// <summary>
		/// Gets non-key columns
		/// </summary>
		/// <param name="table">The table</param>
		public static IEnumerable<ColumnBase> NonKeyColumns(this Table table) {
			if (table == null) throw new ArgumentNullException("table");
			// Only ColumnType.Regular columns pass; primary key and row version columns do not.
			return table.Columns.Where(c => c.ColumnType == ColumnType.Regular);
		}

		/// <summary>
		/// Gets keys and row version columns.
		/// </summary>
		/// <param name="table">The table.</param>
		public static IEnumerable<ColumnBase> KeyAndVersionColumns(this Table table) {
			
			if (table == null) throw new ArgumentNullException("table");
			// These columns locate one stored row for UPDATE and DELETE. Including the row version
			// makes those statements match only when the stored version equals the bound
			// parameter.
			return table.Columns.Where (c => c.ColumnType == ColumnType.PrimaryKey || c.ColumnType == ColumnType.RowVersion);
		}

		/// <summary>
		/// Gets the type discriminator columns
		/// </summary>
		/// <param name="table">The table.</param>
		public static IEnumerable<ColumnBase> TypeDiscriminatorColumns(this Table table) 
		{
			if (table == null) throw new ArgumentNullException("table");
			// The match ignores case. A null TypeDiscriminatorColumnName is replaced before the
			// comparison, so the comparer never receives null.
			return table.Columns.Where(c => StringComparer.OrdinalIgnoreCase.Equals(c.Name, table.TypeDiscriminatorColumnName ?? string.Empty));
		}

		/// <summary>
		/// Creates the SQL statement for SELECT a single row with primary key.
		/// </summary>
		/// <param name="tableSchema">The table schema.</param>
		/// <param name="options">The options.</param>
		public static string CreateSelectSingleStatement(this Table tableSchema, SqlFormatting options) {
			if (tableSchema == null) throw new ArgumentNullException("tableSchema");
			if (options == null) throw new ArgumentNullException("options");
			if (string.IsNullOrEmpty (tableSchema.Name)) throw new ArgumentException ("Table Name is missing.");

			var result = new StringBuilder();
			result.Append ("SELECT ");

			// Every column is selected, each written as the table-qualified column AS its
			// ResultSetName alias. For example, key Id and column Name give SELECT col(Id) AS
			// alias(Id), col(Name) AS alias(Name).
			tableSchema.Columns.JoinStringsToBuffer (result, ", ", c => FormatSelectWithAlias (tableSchema, c, options));

			result.Append (" FROM ");
			result.Append (FormatName (tableSchema, options));
			result.Append (" WHERE ");

			// The row is found by key columns only. Each key is compared with the parameter named
			// by its OriginalIdentifierName, and the comparisons are joined by AND for composite
			// keys.
			KeyColumns (tableSchema).JoinStringsToBuffer (result, " AND ", c => FormatComparsionWithOriginalIdentifier (tableSchema, c, options));

			return result.ToString();
		}

		/// <summary>
		/// Creates the SQL statement for SELECT all rows.
		/// </summary>
		/// <param name="tableSchema">The table schema.</param>
		/// <param name="options">The options.</param>
		public static string CreateSelectAllStatement(this Table tableSchema, SqlFormatting options) {
			if (tableSchema == null) throw new ArgumentNullException("tableSchema");
            if (options == null) throw new ArgumentNullException("options");
            if (string.IsNullOrEmpty(tableSchema.Name)) throw new ArgumentException("Specified Table has missing name.", "tableSchema");

            StringBuilder result  = new StringBuilder();
			result.Append("SELECT ");
			// Same column list as the single-row select but with no WHERE clause, so every row is
			// returned.
			tableSchema.Columns.JoinStringsToBuffer(result, ", ", c => FormatSelectWithAlias(tableSchema, c, options));
			result.Append(" FROM ");
			result.Append (FormatName (tableSchema, options));
			

			return result.ToString();
		}

        /// <summary>
        /// Creates the SQL statement for SELECT all keys of a table.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="options">The options.</param>
        public static string CreateSelectAllKeysStatement(this Table tableSchema, SqlFormatting options) {

            if (tableSchema == null) throw new ArgumentNullException("tableSchema");
            if (options == null) throw new ArgumentNullException("options");
            if (string.IsNullOrEmpty(tableSchema.Name)) throw new ArgumentException("Specified Table has missing name.", "tableSchema");

            StringBuilder result = new StringBuilder();
            result.Append("SELECT ");
            // Key columns come first, then any discriminator column. Cast lifts the KeyBase
            // sequence to ColumnBase so that Concat accepts the discriminator sequence.
            KeyColumns(tableSchema).Cast<ColumnBase>().Concat(TypeDiscriminatorColumns(tableSchema))
                .JoinStringsToBuffer(result, ", ", c => FormatSelectWithAlias(tableSchema, c, options));
            result.Append(" FROM ");
            result.Append(FormatName(tableSchema, options));


            return result.ToString();
        }

        /// <summary>
        /// Creates the SQL statement for UPDATing row in table.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="options">The options.</param>
        public static string CreateUpdateStatement(this Table tableSchema, SqlFormatting options) {
            if (tableSchema == null) throw new ArgumentNullException("tableSchema");
            if (options == null) throw new ArgumentNullException("options");
            if (string.IsNullOrEmpty(tableSchema.Name)) throw new ArgumentException("Table Name is missing");

            var result = new StringBuilder();

            result.Append("UPDATE ");
            result.Append(FormatName(tableSchema, options));
            result.Append(" SET ");

            // SET takes every column not flagged SkipOnUpdate and drops primary keys unless
            // IsMutable. The || short-circuits, so the KeyBase cast runs only for PrimaryKey
            // columns, and it throws InvalidCastException if such a column is not a KeyBase.
            tableSchema.Columns.Where(c => !c.SkipOnUpdate)
                .Where(c => c.ColumnType != ColumnType.PrimaryKey || ((KeyBase)c).IsMutable)
                .JoinStringsToBuffer(result, ", ", c => FormatComparsionWithParameter(tableSchema, c, options));

            result.Append(" WHERE ");
            // Keys are bound to their original identifier parameters and row version columns to
            // their ResultSetName parameters. A mutable key is therefore set from its new-value
            // parameter but located by its original one.
            KeyAndVersionColumns(tableSchema).JoinStringsToBuffer(result, " AND ", c => FormatComparsionWithOriginalIdentifier(tableSchema, c, options));

            return result.ToString();
        }

        /// <summary>
        /// Creates the SQL statement for INSERTing row in table.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="options">The options.</param>
        public static string CreateInsertStatement(this Table tableSchema, SqlFormatting options) {
			if (tableSchema == null) throw new ArgumentNullException("tableSchema");
			if (options == null) throw new ArgumentNullException("options");
			if (string.IsNullOrEmpty (tableSchema.Name)) throw new ArgumentException ("Table name is missing");

			var result = new StringBuilder();

			result.Append ("INSERT INTO ");
			result.Append (FormatName (tableSchema,  options));
			result.Append (" (");

			// The column list and the VALUES list apply the same filter to the same Columns order,
			// so the nth name pairs with the nth parameter.
			tableSchema.Columns.Where (c => !c.SkipOnInsert).JoinStringsToBuffer (result, ", ", c => options.Column(c.Name));
			result.Append (") VALUES ( ");

			// Every value is a parameter: regular columns and mutable keys use ResultSetName, and
			// immutable keys use OriginalIdentifierName.
			tableSchema.Columns.Where (c => !c.SkipOnInsert)
				.JoinStringsToBuffer (result, ", ", c => ToResultsetNameOrOriginalName (c, options));

			result.Append (" )");
			return result.ToString();
		}

        /// <summary>
        /// Creates the SQL statement for SELECTing last ID.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="options">The options.</param>
        public static string CreateSelectLastIdentity(this Table tableSchema, SqlFormatting options) {
			
			if (Object.ReferenceEquals (tableSchema, null)) throw new ArgumentNullException("tableSchema");
			if (Object.ReferenceEquals (options, null)) throw new ArgumentNullException("options");
			if (string.IsNullOrEmpty (tableSchema.Name)) throw new ArgumentException ("Table Name is missing.");

			// Only the first key column is used, even for composite keys. The check below catches
			// tables that have no PrimaryKey column of type KeyBase.
			KeyBase key = KeyColumns (tableSchema).FirstOrDefault();

			if (key == null) throw new ArgumentException("Table does not contain key columns.");

			// The identity source is the key's IdentifierGeneratorName, or the table name when
			// that is null. The SQL text itself comes entirely from options.LastIdentifierOfTable.
			return options.LastIdentifierOfTable (key.IdentifierGeneratorName ?? tableSchema.Name, key.NewIdentifierName);
		}


        /// <summary>
        /// Creates the SQL statement for deleting a row inside of table.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="options">The options.</param>
        public static string CreateDeleteStatement(this Table tableSchema, SqlFormatting options) {
            if (tableSchema == null) throw new ArgumentNullException("tableSchema");
            if (options == null) throw new ArgumentNullException("options");
            if (string.IsNullOrEmpty(tableSchema.Name)) throw new ArgumentException("Table name is missing");

            StringBuilder result = new StringBuilder();
            result.Append("DELETE FROM ");
            result.Append(FormatName(tableSchema, options));
            result.Append(" WHERE ");

            // Deletion matches on keys plus row version exactly as UPDATE does, using the same
            // filter and comparison format.
            KeyAndVersionColumns(tableSchema).JoinStringsToBuffer(result, " AND ", c => FormatComparsionWithOriginalIdentifier(tableSchema, c, options));

            return result.ToString();
        }


        /// <summary>
        /// Creates the table per class inheritance select statement.
        /// </summary>
        /// <param name="tables">The tables with the same primary key column name and value type.</param>
        /// <param name="discriminatorFieldName">Name of the discriminator field, which will contain a table's type ID.</param>
        /// <param name="primaryKeyParameterName">Name of the SqlParameter with primary key. It identifier is not allowd to be the same as column or discriminator field. Use SqlFormatting.Parameter to format propper SqlParameter name.</param>
        /// <param name="options">The options.</param>
        public static string CreateTablePerClassInheritanceSelectSingle(
                                                    this IEnumerable<Table> tables,
                                                    string discriminatorFieldName,
                                                    string primaryKeyParameterName,
                                                    SqlFormatting options) {

			if (tables == null) throw new ArgumentNullException ("tables");
			if (string.IsNullOrEmpty (discriminatorFieldName)) throw new ArgumentNullException ("discriminatorFieldName");
			if (string.IsNullOrEmpty (primaryKeyParameterName)) throw new ArgumentNullException ("primaryKeyParameterName");
			if (options == null) throw new ArgumentNullException ("options");

			// Both names are trimmed before the equality and collision checks. Those checks also
			// trim column names, so surrounding spaces cannot hide a clash.
			discriminatorFieldName = discriminatorFieldName.Trim ();
			primaryKeyParameterName = primaryKeyParameterName.Trim ();

			// The comparison ignores case, so names differing only in letter case are rejected
			// too.
			if (StringComparer.OrdinalIgnoreCase.Equals (discriminatorFieldName, primaryKeyParameterName)) throw new ArgumentException ("Primary key parameter name is equal to discriminator field name.");

			//Check Table UNION invariants
			ThrowIfTableStructureInvalid (tables, discriminatorFieldName, primaryKeyParameterName);


			//Create column name collection

			var columnsSet = tables.SelectMany (t => t.Columns).Select (c => c.Name).Distinct (StringComparer.OrdinalIgnoreCase);
			// Each branch's select list starts with the table's TypeId as a string literal, with
			// single quotes doubled, aliased to the discriminator field. It then lists every
			// distinct column name across all tables, ignoring case, and writes NULL AS name where
			// this table lacks that column. For tables A(Id, X) and B(Id, Y) this gives 'A' AS d,
			// Id, X, NULL AS Y and 'B' AS d, Id, NULL AS X, Y, so every branch has the same width.
			// Column names here are bare, not table-qualified.
			Func<Table, string> columnsStringFromTable = (Table t) => 
				
				new[] { string.Format (CultureInfo.InvariantCulture, "'{0}' AS {1}", 
								t.TypeId.Replace ("'", "''"), 
								options.Column (discriminatorFieldName)) }
				.Concat (
				columnsSet.Select  (columnName  => t.Columns.Any(
											column => StringComparer.OrdinalIgnoreCase.Equals (column.Name, columnName))
										? options.Column (columnName) :  "NULL AS " + options.Column (columnName)
                    )).JoinToString(", ", item => item);
			

			// First() finds an element because ThrowIfTableStructureInvalid has already required
			// exactly one key column per table. Every branch binds the same single parameter.
			Func<Table, string> whereStringFromTable = (Table t) =>
				string.Format(CultureInfo.InvariantCulture,
				"{0} = {1}", options.Column (t.KeyColumns().First().Name), options.Parameter(primaryKeyParameterName)
			);
		

			//Compose
			var queries = tables.Select (t => string.Format (CultureInfo.InvariantCulture, 
															"SELECT {0} FROM {1} WHERE {2}", 
															columnsStringFromTable(t), 
															options.Table (null, t.Name),
															whereStringFromTable(t)
											)
				);

			// Branches are joined by a line break, a tab-indented UNION and another line break. An
			// empty tables sequence passes every check and yields an empty string.
			return queries.JoinToString("\r\n\tUNION\r\n", s => s);

		}

		/// <summary>
		/// Rejects inputs the UNION cannot express: a parameter or discriminator name equal to any
		/// trimmed column name (ignoring case), a missing TypeId, repeated TypeIds, and any table
		/// without exactly one primary key column. The tables sequence is enumerated once per
		/// check.
		/// </summary>
		private static void ThrowIfTableStructureInvalid (IEnumerable<Table> tables, string discriminatorFieldName, string primaryKeyParameterName)
		{
			if (tables.SelectMany (t => t.Columns).Select (c => c.Name).Any (n => StringComparer.OrdinalIgnoreCase.Equals (n.Trim(), primaryKeyParameterName))) throw new ArgumentException ("Primary key name match column name of specified table.");
			if (tables.SelectMany (t => t.Columns).Select (c => c.Name).Any (n => StringComparer.OrdinalIgnoreCase.Equals (n.Trim(), discriminatorFieldName))) throw new ArgumentException ("Primary key name match column name of specified table.");

			if (tables.Any (t => string.IsNullOrEmpty (t.TypeId))) throw new ArgumentException ("TypeId is missing for table.");
			// Comparing the distinct count with the total count catches duplicates. For example,
			// TypeIds A, a and B give 2 distinct values out of 3, so the call throws.
			if (tables.Select (t => t.TypeId).Distinct (StringComparer.OrdinalIgnoreCase).Count () != tables.Count ()) throw new ArgumentException ("TypeId values is not unique.");

			if (tables.Any (t => t.KeyColumns ().Count () != 1)) throw new ArgumentException ("There is table with missing primary key or composite primary key.");
		}

		/// <summary>
		/// The first argument of options.Table is null at every call in this class, so table names
		/// are passed without a first-argument value.
		/// </summary>
		private static string FormatName (this Table tableSchema, SqlFormatting options)
		{
			if (tableSchema == null) throw new ArgumentNullException ("tableSchema");
			if (options == null) throw new ArgumentNullException ("options");
			if (string.IsNullOrEmpty (tableSchema.Name)) throw new ArgumentException ("Invalid table name");

			return options.Table (null, tableSchema.Name);
		}

		private static string FormatColumn(this Table tableSchema, ColumnBase column, SqlFormatting options) {
			if (tableSchema == null) throw new ArgumentNullException ("tableSchema");
			if (column == null) throw new ArgumentNullException ("column");
			if (options == null) throw new ArgumentNullException ("options");
			if (string.IsNullOrEmpty (tableSchema.Name)) throw new ArgumentException ("Table Name is missing");
			if (string.IsNullOrEmpty (column.Name)) throw new ArgumentException ("Column Name is missing");
		
			// The column is qualified by the formatted table name, the form used in SELECT, SET
			// and WHERE lists. INSERT and the UNION query use bare column names.
			return options.Column (options.Table (null, tableSchema.Name), column.Name);
		}


		private static string FormatParameter (this ColumnBase column, SqlFormatting options)
		{
			if (column == null) throw new ArgumentNullException ("column");
			if (options == null) throw new ArgumentNullException ("options");
 

			// The parameter is named after the column's ResultSetName, not its Name.
			return options.Parameter (column.ResultSetName);
		}
		
		private static string FormatComparsionWithParameter(this Table table, ColumnBase column, SqlFormatting options) 
		{
			if (table == null) throw new ArgumentNullException ("table");
			if (column == null) throw new ArgumentNullException ("column");
			if (options == null) throw new ArgumentNullException ("options");
		
			// Used for SET items, where the col = param text acts as an assignment.
			return string.Format(CultureInfo.InvariantCulture, "{0} = {1}", FormatColumn(table, column, options), FormatParameter(column, options));
		}
		
		private static string FormatComparsionWithOriginalIdentifier(this Table table, ColumnBase column, SqlFormatting options) {
			if (table == null) throw new ArgumentNullException ("table");
			if (column == null) throw new ArgumentNullException ("column");
			if (options == null) throw new ArgumentNullException ("options");

			string paramName = column.ResultSetName;

			// A key column binds to its OriginalIdentifierName parameter; any other column, such
			// as a row version, keeps its ResultSetName.
			KeyBase keyColumn = column as KeyBase;

			if (keyColumn != null) 
				paramName = keyColumn.OriginalIdentifierName;

			return string.Format(CultureInfo.InvariantCulture, "{0} = {1}", FormatColumn(table, column, options), options.Parameter(paramName));
		}
		
		private static string FormatSelectWithAlias(this Table table, ColumnBase column, SqlFormatting options) {
			if (table == null) throw new ArgumentNullException ("table");
			if (column == null) throw new ArgumentNullException ("column");
			if (options == null) throw new ArgumentNullException ("options");

			// The alias is ResultSetName passed through options.Column, so a result set column can
			// be named differently from its table column.
			return string.Format(CultureInfo.InvariantCulture, "{0} AS {1}", FormatColumn(table, column, options), options.Column(column.ResultSetName));
		}



		private static string ToResultsetNameOrOriginalName (this ColumnBase column , SqlFormatting options)
		{
			if (column == null) throw new ArgumentNullException ("column");
			if (options == null) throw new ArgumentNullException ("options");



			KeyBase key = column as KeyBase;
			if (key != null)
				return key.IsMutable ? options.Parameter(key.ResultSetName) : options.Parameter (key.OriginalIdentifierName);

			return options.Parameter (column.ResultSetName);
		}



		/// <summary>
		/// Converts each item and places the separator only between items. For example, a, b, c
		/// with ", " becomes "a, b, c"; one item gets no separator and no items give an empty
		/// string. A null or empty separator is rejected.
		/// </summary>
		private static string JoinToString<T>(this IEnumerable<T> source, string separator, Func<T, string> stringConverter) {

			if (source == null) throw new ArgumentNullException("source");
			if (string.IsNullOrEmpty(separator)) throw new ArgumentNullException("separator");
			if (stringConverter == null) throw new ArgumentNullException("stringConverter");

			StringBuilder result = new StringBuilder();
			
			IEnumerator<T> enumerator = source.GetEnumerator();
			
			// The first item is written without a leading separator; the loop then prefixes each
			// later item with one.
			if (enumerator.MoveNext()) {
				result.Append(stringConverter(enumerator.Current));
			}

			while (enumerator.MoveNext()) {
				result.Append(separator);
				result.Append(stringConverter(enumerator.Current));
			}
			
			return result.ToString();
		}

		/// <summary>
		/// Uses the same joining rule as JoinToString but appends to the caller's builder, so a
		/// whole statement stays in one buffer. An empty source appends nothing.
		/// </summary>
		private static void JoinStringsToBuffer<T>(this IEnumerable<T> source, StringBuilder buffer, string separator, Func<T, string> stringConverter) {
			if (source == null) throw new ArgumentNullException("source");
			if (string.IsNullOrEmpty(separator)) throw new ArgumentNullException("separator");
			if (stringConverter == null) throw new ArgumentNullException("stringConverter");
			
			var enumerator = source.GetEnumerator();
			
			if (enumerator.MoveNext()) {
				buffer.Append(stringConverter(enumerator.Current));
			}
			
			while (enumerator.MoveNext()) {
				buffer.Append(separator);
				buffer.Append(stringConverter(enumerator.Current));
			}
		}


	}
}
