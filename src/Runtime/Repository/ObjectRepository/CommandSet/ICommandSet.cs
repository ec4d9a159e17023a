using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.ObjectRepository.CommandSet;

/// <summary>
///   Command set interface.
/// </summary>
public interface ICommandSet : IRuntimeComponent
{
	/// <summary>
	///   Gets the select command.
	/// </summary>
	/// <value>The select command.</value>
	ICommand SelectCommand { get; }

	/// <summary>
	///   Gets the insert command.
	/// </summary>
	/// <value>The insert command.</value>
	ICommand InsertCommand { get; }

	/// <summary>
	///   Gets the update command.
	/// </summary>
	/// <value>The update command.</value>
	ICommand UpdateCommand { get; }

	/// <summary>
	///   Gets the delete command.
	/// </summary>
	/// <value>The delet command.</value>
	ICommand DeleteCommand { get; }
}
