/*
 * Plain settable holder for a table's name, its columns, and two strings naming a type
 * discriminator column and a type id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace OverStore.Configuration.TableSchema
{
    public sealed class Table
    {
        public Table()
        {
            // Starts as an empty collection, so Columns is non-null until a caller assigns another
            // value.
            Columns = new Collection<ColumnBase>();
        }

        public string Name { get; set; }
        public IEnumerable<ColumnBase> Columns { get; set; }
        public string TypeDiscriminatorColumnName { get; set; }
        public string TypeId { get; set; }
    }
}
