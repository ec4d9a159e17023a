using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.Repository.CallbackManager;

/// <summary>
///   Callback manager interface.
/// </summary>
/// <typeparam name = "TInstance">The instance type.</typeparam>
public interface ICallbackManager<TInstance> : IRuntimeComponent
	where TInstance : class
{
	/// <summary>
	///   Calls the specified callback.
	/// </summary>
	/// <param name = "instance">The instance.</param>
	/// <param name = "operation">The operation.</param>
	/// <returns><code>true</code> if persistence operation can be performed; otherwise <code>false</code>.</returns>
	bool Callback(TInstance instance, PersistenceOperation operation);
}

/// <summary>
///   Represents a persistence operation.
/// </summary>
public enum PersistenceOperation
{
	/// <summary>
	///   Data loading.
	/// </summary>
	DataLoading = 0,

	/// <summary>
	///   Data loaded.
	/// </summary>
	DataLoaded = 1,

	/// <summary>
	///   Saving.
	/// </summary>
	Saving = 2,

	/// <summary>
	///   Saved.
	/// </summary>
	Saved = 3,

	/// <summary>
	///   Persisting.
	/// </summary>
	Persisting = 4,

	/// <summary>
	///   Persisted.
	/// </summary>
	Persisted = 5,

	/// <summary>
	///   Mark as deleted.
	/// </summary>
	MarkingAsDeleted = 6,

	/// <summary>
	///   Adding.
	/// </summary>
	Adding = 7,

	/// <summary>
	/// Accepting changes.
	/// </summary>
	AcceptingChanges = 8
}
