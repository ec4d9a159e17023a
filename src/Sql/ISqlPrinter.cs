/*
 * Renders a TableExpression as a string of SQL text.
 */
namespace OverStore.Sql
{
    public interface ISqlPrinter
    {
        string ToSqlString(TableExpression expression);
    }
}
