/*
 * Selects where an ADO command's result comes from, or how two sources merge.
 */
namespace OverStore.Runtime.Storage
{
    public enum AdoCommandResultType
    {
        OutputParameters,
        DataReaderResultSet,
        MergePreferResultSet,
        MergePreferOutputParameters
    }
}
