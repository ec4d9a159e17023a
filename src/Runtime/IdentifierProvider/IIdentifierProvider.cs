using OverStore.Runtime.Storage;

namespace OverStore.Runtime.IdentifierProvider;

/// <summary>
///   This interface provides identifier from a database data.
/// </summary>
/// <typeparam name = "TIdentifier">Type of identifier.</typeparam>
public interface IIdentifierProvider<TIdentifier>
	: IRuntimeComponent
{
	/// <summary>
	///   Gets the identifier from the data.
	/// </summary>
	/// <param name = "data">Data to read an identifier from.</param>
	/// <returns>Returns an identifier for the object.</returns>
	TIdentifier GetIdentifier(TypedRecord data);
}
