using System;

namespace OverStore.Runtime.Repository.DeferredLoader;

/// <summary>
/// Interface for the persistence instance which supports deferred loading (SELECT N+1 fix) by itself.
/// </summary>
public interface IDeferredLoadingSupport
{
	/// <summary>
	/// Hooks up for the LoadingRequired persistence event.
	/// </summary>
	event EventHandler LoadingRequired;
}

/// <summary>
///   Interface for the deferred loader. The deferred loader delays instance loading until this instance will be directly requested.
/// </summary>
/// <typeparam name = "TInstance">Type of instance for which we want delay loading.</typeparam>
public interface IDeferredLoader<TInstance>
	: IRuntimeComponent
	where TInstance : class
{
	/// <summary>
	///   Gets a value indicating whether loader is enabled.
	/// </summary>
	/// <value>
	///   Returns <code>true</code> if loading should be lazy; otherwise <code>false</code>.
	/// </value>
	bool IsEnabled { get; }

	/// <summary>
	///   Loads the specified instance or delays loading.
	/// </summary>
	/// <param name = "instance">Instance to load.</param>
	/// <param name = "loadAction">Action that should be used to load instance.</param>
	void LoadOrDelay(TInstance instance, Action<TInstance> loadAction);

	/// <summary>
	/// Checks whether instance is marked for loading by this deferred loader.
	/// </summary>
	/// <param name="instance">Instance to check.</param>
	/// <returns><code>true</code> if instance should be loaded by the loader; otherwise <code>false</code>.</returns>
	bool IsWaitForLoading(TInstance instance);
}
