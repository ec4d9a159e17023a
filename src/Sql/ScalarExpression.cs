namespace OverStore.Sql
{
    /// <summary>
    /// Defines a class which represents a scalar value that will be used in a query.
    /// </summary>
    public abstract class ScalarExpression
    {
    }
}
