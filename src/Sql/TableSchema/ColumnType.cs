/*
 * Marks a table column as regular, primary key or row version.
 */
namespace OverStore.Sql.TableSchema
{
    public enum ColumnType
    {
        Regular,
        PrimaryKey,
        RowVersion
    }
}
