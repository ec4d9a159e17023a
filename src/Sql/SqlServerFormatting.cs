using System;

namespace OverStore.Sql
{
    /// <summary>
    /// Defines the Sql Server specific formatting of the SQL code.
    /// </summary>
    public class SqlServerFormatting : SqlFormatting
    {
        /// <summary>
        /// Table the specified schema.
        /// </summary>
        /// <param name="schema">The schema. </param>
        /// <param name="tableName">The table name. </param>
        /// <returns>The element formatted as table.</returns>
        public override string Table(string schema, string tableName)
        {
            // An empty table name is rejected too, reported as ArgumentNullException.
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");

            // Without a schema the table is bracketed alone, so a null or empty schema gives
            // "[Orders]" instead of "[].[Orders]".
            if (string.IsNullOrEmpty(schema))
                return string.Format("[{0}]", tableName);

            // For example, schema "dbo" and table "Orders" give "[dbo].[Orders]". Names are
            // wrapped in brackets but are not escaped, so a name containing "]" would produce
            // broken SQL.
            return string.Format("[{0}].[{1}]", schema, tableName);
        }

        /// <summary>
        /// Columns the specified element formatted as table or alias.
        /// </summary>
        /// <param name="formattedTableOrAlias">The element formatted as table or alias.</param>
        /// <param name="column">The column.</param>
        /// <returns>The formatted column.</returns>
        public override string Column(string formattedTableOrAlias, string column)
        {
            if (string.IsNullOrEmpty(formattedTableOrAlias))
                throw new ArgumentNullException("formattedTableOrAlias");
            if (string.IsNullOrEmpty(column))
                throw new ArgumentNullException("column");
            // The table part is inserted as given, because it is expected to be already formatted,
            // for example "[dbo].[Orders].[Id]" or "o.[Id]".
            return string.Format("{0}.[{1}]", formattedTableOrAlias, column);
        }

        /// <summary>
        /// Columns the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The formatted column.</returns>
        public override string Column(string column)
        {
            if (string.IsNullOrEmpty(column))
                throw new ArgumentNullException("column");
            return string.Format("[{0}]", column);
        }

        /// <summary>
        /// Gets the formatted for the Sql Server parameter name.
        /// Sql Server uses @ in front of the parameter name.
        /// </summary>
        public override string Parameter(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
                throw new ArgumentNullException("parameterName");
            // For example, "Id" becomes "@Id". The name is used without any other change.
            return "@" + parameterName;
        }

        /// <summary>
        /// Indicate if Sql Server supports query batch execution.
        /// </summary>
        public override bool SupportsCompositeCommands
        {
            get { return true; }
        }

        /// <summary>
        /// Indicate whether the datasource supports or not schemas for tables.
        /// </summary>
        public override bool SupportSqlSchemas
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports identifier generation.
        /// </summary>
        public override bool SupportsIdentifierGeneration
        {
            get { return true; }
        }

        /// <summary>
        /// Generates the sql to be used to extract the identifier that was generated.
        /// </summary>
        /// <param name="tableName">The name of the table which the last insert was been performed. </param>
        /// <param name="identifierAlias">The alias used to extract key.</param>
        /// <returns>The sql used to extract the identifier that was generated</returns>
        public override string LastIdentifierOfTable(string tableName, string identifierAlias)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            if (string.IsNullOrEmpty(identifierAlias))
                throw new ArgumentNullException("identifierAlias");

            // The table name is required but is not used in the SQL. @@Identity returns the last
            // identity value generated on the connection, not the last one for this table.
            return string.Format("SELECT @@Identity AS {0}", identifierAlias);
        }
    }


    /// <summary>
    /// Defines the SQLCE specific formatting of the SQL code.
    /// </summary>
    public class SqlServerCeFormatting : SqlFormatting
    {
        /// <summary>
        /// Table the specified schema.
        /// </summary>
        /// <param name="schema">The schema. </param>
        /// <param name="tableName">The table name. </param>
        /// <returns>The element formatted as table.</returns>
        public override string Table(string schema, string tableName)
        {
            // Engine without schemas: the schema is ignored and the table name is not checked, so
            // a null name gives "[]".
            return string.Format("[{0}]", tableName);
        }

        /// <summary>
        /// Columns the specified element formatted as table or alias.
        /// </summary>
        /// <param name="formattedTableOrAlias">The element formatted as table or alias.</param>
        /// <param name="column">The column.</param>
        /// <returns>The formatted column.</returns>
        public override string Column(string formattedTableOrAlias, string column)
        {
            if (string.IsNullOrEmpty(formattedTableOrAlias))
                throw new ArgumentNullException("formattedTableOrAlias");
            if (string.IsNullOrEmpty(column))
                throw new ArgumentNullException("column");
            return string.Format("{0}.[{1}]", formattedTableOrAlias, column);
        }

        /// <summary>
        /// Columns the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The formatted column.</returns>
        public override string Column(string column)
        {
            if (string.IsNullOrEmpty(column))
                throw new ArgumentNullException("column");
            return string.Format("[{0}]", column);
        }

        /// <summary>
        /// Gets the formatted for the Sql Server parameter name.
        /// Sql Server uses @ in front of the parameter name.
        /// </summary>
        public override string Parameter(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
                throw new ArgumentNullException("parameterName");
            return "@" + parameterName;
        }

        /// <summary>
        /// Indicate if Sql Server supports query batch execution.
        /// </summary>
        public override bool SupportsCompositeCommands
        {
            // Batching is turned off for this engine, so statements such as the identity query
            // have to be sent as separate commands.
            get { return false; }
        }

        /// <summary>
        /// Indicate whether the datasource supports or not schemas for tables.
        /// </summary>
        public override bool SupportSqlSchemas
        {
            get
            {
                // Matches Table, which drops the schema for this engine.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance supports identifier generation.
        /// </summary>
        public override bool SupportsIdentifierGeneration
        {
            get { return true; }
        }

        /// <summary>
        /// Generates the sql to be used to extract the identifier that was generated.
        /// </summary>
        /// <param name="tableName">The name of the table which the last insert was been performed. </param>
        /// <param name="identifierAlias">The alias used to extract key.</param>
        /// <returns>The sql used to extract the identifier that was generated</returns>
        public override string LastIdentifierOfTable(string tableName, string identifierAlias)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");
            if (string.IsNullOrEmpty(identifierAlias))
                throw new ArgumentNullException("identifierAlias");

            // Same SQL as the Sql Server format. Because composite commands are turned off here,
            // it has to run as its own command after the insert.
            return string.Format("SELECT @@Identity AS {0}", identifierAlias);
        }
    }
}
