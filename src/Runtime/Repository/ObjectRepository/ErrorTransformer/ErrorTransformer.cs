namespace OverStore.Runtime.Repository.ObjectRepository.ErrorTransformer;

/// <summary>
///   Message match type.
/// </summary>
public enum MessageMatchType
{
	/// <summary>
	///   Described pattern is contained in the message.
	/// </summary>
	MessageContainsPattern = 0,

	/// <summary>
	///   Pattern is equal to the exception message.
	/// </summary>
	PatternEqualsMessage = 1,

	/// <summary>
	///   Matching is based on the regexp match.
	/// </summary>
	MessageMatchRegexPattern = 2
}

/// <summary>
/// Error transformer. Can be used for datatype specific transformation from driver specific error codes to descriptive persistence errors.
/// </summary>
public interface IErrorTransformer<TInstance> : IRuntimeComponent where TInstance : class
{
	/// <summary>
	/// Transforms persistence exception to the replacement for swallowing or other processing.
	/// </summary>
	void Transform(PersistingRuntimeException ex);
}
