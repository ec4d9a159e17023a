/*
 * Chooses which of two merged results takes precedence.
 */
namespace OverStore.Runtime.Storage
{
    public enum ResultComposition
    {
        MergePreferFirst,
        MergePreferSecond
    }
}
