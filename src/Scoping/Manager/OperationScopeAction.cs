/*
 * Names completing and failing scope stages, each followed by a post stage.
 */
namespace OverStore.Scoping.Manager
{
    public enum OperationScopeAction
    {
        Completing,
        Failing,
        PostCompleting,
        PostFailing
    }
}
