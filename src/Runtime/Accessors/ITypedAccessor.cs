namespace OverStore.Runtime.Accessors;

/// <summary>
///   Interface to access a member of a specific type to read and/or write it in a uniformly way.
/// </summary>
/// <typeparam name = "TInstance">Type of the inspected object.</typeparam>
/// <typeparam name = "TValue">Type of the expected member.</typeparam>
public interface ITypedAccessor<TInstance, TValue> : IAccessor
{
	/// <summary>
	///   Get the value of the member from the object.
	/// </summary>
	/// <param name = "instance">Object to inspect.</param>
	/// <returns>The returned member value.</returns>
	TValue GetValue(TInstance instance);

	/// <summary>
	///   Set the value of the member to the object.
	/// </summary>
	/// <param name = "instance">Object to modify.</param>
	/// <param name = "value">Value to assign.</param>
	void SetValue(TInstance instance, TValue value);
}
