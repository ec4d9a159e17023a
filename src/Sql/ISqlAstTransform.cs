/*
 * Maps a TableExpression to a new TableExpression returned to the caller.
 */
namespace OverStore.Sql
{
    public interface ISqlAstTransform
    {
        TableExpression Transform(TableExpression sourceExpression);
    }
}
