/*
 * Declares the storage contract: running one command into a single TypedRecord with the affected
 * row count returned through an out parameter, reading many records, opening scopes and disposal.
 */
namespace OverStore.Runtime.Storage
{
    using System.Collections.Generic;
    using OverStore.Scoping;
    using OverStore.Sql;

    public interface IDataStorage : IRuntimeComponent, System.IDisposable
    {
        SqlFormatting SqlFormatting { get; }

        TypedRecord Execute(ICommand command, IRecord parameters, out int rowsAffected);

        IEnumerable<TypedRecord> ReadAll(ICommand command, IRecord parameters);

        bool Disposed { get; }

        OperationScope OpenScope();
    }
}
