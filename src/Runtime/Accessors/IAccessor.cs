namespace OverStore.Runtime.Accessors;

/// <summary>
///   Interface to access a member of any type to read and/or write it in a uniformly way.
/// </summary>
public interface IAccessor
{
	/// <summary>
	///   Retrieve the value of the member from object.
	/// </summary>
	/// <param name = "instance">Object to inspect.</param>
	/// <returns>The returned member value.</returns>
	object GetValue(object instance);

	/// <summary>
	///   Set the value of the member to object.
	/// </summary>
	/// <param name = "instance">Object to modify.</param>
	/// <param name = "value">Value to assign.</param>
	void SetValue(object instance, object value);
}
