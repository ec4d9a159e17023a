/*
 * Describes how one member of TInstance maps to a named column. It reads the member's value,
 * applies a record's value back onto the instance and creates the column definition. It also
 * contributes to an instance hash and joins persistence callbacks with the same signature as the
 * delegate callbacks.
 */
namespace OverStore.Configuration.ObjectRepository
{
    using OverStore.Runtime.ObjectRepository;
    using OverStore.Runtime.ObjectRepository.CallbackManager;
    using OverStore.Runtime.PersistenceServiceProvider;
    using OverStore.Runtime.Storage;
    using OverStore.Sql.TableSchema;

    public interface IMapping<TInstance>
        where TInstance : class
    {
        string Column { get; }
        

        object GetInstanceValue(TInstance instance, IRegistry registry);

        void SetInstanceValue(TypedRecord data, TInstance instance, IRegistry registry);

        ColumnBase CreateColumn();

        int GetInstanceHash(TInstance instance);

        bool Callback(TInstance instance, PersistenceOperation operation, IPersistenceServiceProvider provider);

    }
}
