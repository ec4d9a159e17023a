/*
 * A SQL table expression naming a table through a settable Name property.
 */
using System;

namespace OverStore.Sql
{
    public class TableReference : TableExpression
    {
        private String name;

        public String Name
        {
            get { return this.name; }
            // Stores any value unchecked, including null or empty.
            set { this.name = value; }
        }
    }
}
