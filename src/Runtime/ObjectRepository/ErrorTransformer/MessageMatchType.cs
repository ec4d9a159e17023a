/*
 * Ways an error message can be matched against a pattern: substring, exact equality or regular
 * expression.
 */
namespace OverStore.Runtime.ObjectRepository.ErrorTransformer
{
    public enum MessageMatchType
    {
        MessageContainsPattern,
        PatternEqualsMessage,
        MessageMatchRegexPattern
    }
}
