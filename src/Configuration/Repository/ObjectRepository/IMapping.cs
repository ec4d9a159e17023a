using System;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.CallbackManager;
using OverStore.Runtime.Storage;
using OverStore.Sql.TableSchema;

namespace OverStore.Configuration.Repository.ObjectRepository;

/// <summary>
///   The interface for the external mapping.
/// </summary>
/// <typeparam name = "TInstance">The type of instance.</typeparam>
public interface IMapping<TInstance>
	where TInstance : class
{
	/// <summary>
	///   Gets the column name.
	/// </summary>
	/// <value>
	///   The column name.
	/// </value>
	string Column { get; }

	/// <summary>
	///   Gets the instance value.
	/// </summary>
	/// <param name = "instance">The object instance.</param>
	/// <param name = "provider">Object provider.</param>
	/// <returns>The instance value represented as object.</returns>
	object GetInstanceValue(TInstance instance, IPersistenceServiceProvider provider);

	/// <summary>
	///   Sets the instance value.
	/// </summary>
	/// <param name = "data">The data to apply to instance.</param>
	/// <param name = "instance">The object instance.</param>
	/// <param name = "provider">Object provider.</param>
	void SetInstanceValue(TypedRecord data, TInstance instance, IPersistenceServiceProvider provider);

	/// <summary>
	///   Creates the column.
	/// </summary>
	/// <returns>The new column.</returns>
	ColumnBase CreateColumn();

	/// <summary>
	///   Gets the instance value hash.
	/// </summary>
	/// <param name = "instance">The instance.</param>
	/// <returns>The hash for the value.</returns>
	int GetInstanceHash(TInstance instance);

	/// <summary>
	///   Callbacks the specified callback operation.
	/// </summary>
	/// <param name = "instance">The instance.</param>
	/// <param name = "operation">The operation.</param>
	/// <param name = "provider">Object provider.</param>
	/// <returns>Returns persistence status.</returns>
	bool Callback(TInstance instance, PersistenceOperation operation, IPersistenceServiceProvider provider);
}
