using OverStore.Sql;

namespace OverStore.Tests
{
    /// <summary>
    /// SQL Server formatting with unqualified column names, which SQLite needs in UPDATE ... SET.
    /// </summary>
    public sealed class SqliteFormatting : SqlServerFormatting
    {
        public override string Column(string formattedTableOrAlias, string column)
        {
            return Column(column);
        }
    }
}
