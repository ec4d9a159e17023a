/*
 * A scalar expression that names a column by its table and column strings.
 */
namespace OverStore.Sql
{
    public class Column : ScalarExpression
    {
        public string Table { get; set; }
        public string Name { get; set; }
    }
}
