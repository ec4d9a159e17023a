namespace OverStore.Sql
{
    /// <summary>
    /// Defines a class which represents a table that will be used in a query.
    /// </summary>
    public abstract class TableExpression
    {
    }
}
