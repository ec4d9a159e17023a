using System;
using OverStore.Configuration.Validation;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.ObjectRepository.ChangesTracker;

namespace OverStore.Configuration.Repository.ObjectRepository.ChangesTracker;

/// <summary>
///   Configuration class that is used to define delegate changes tracker.
/// </summary>
/// <typeparam name = "TInstance">Type of instance.</typeparam>
/// <typeparam name = "TIdentifier">Type of instance identifier.</typeparam>
/// <typeparam name = "TState">Type of state.</typeparam>
public sealed class DelegateChangesTrackerConfiguration<TInstance, TIdentifier, TState>
    : IComponentConfiguration<ChangesTracker<TInstance>>
    , ISupportValidation
    where TInstance : class
    where TState : IEquatable<TState>
{
	/// <summary>
	///   Gets or sets function that is used to get dump.
	/// </summary>
	/// <value>
	///   Function that provides dump.
	/// </value>
	public Func<TInstance, TState> GetStateFunc { get; set; }

	/// <summary>
	///   Creates a new instance of a component defined by this configuration.
	/// </summary>
	/// <param name = "context">OverStore context.</param>
	/// <returns>Returns component instance.</returns>
	public ChangesTracker<TInstance> CreateComponent(IOverStoreContext context)
	{
		// The context supplies the persistence service provider passed to the tracker, so a null
		// context is rejected before anything else.
		if (context == null) throw new ArgumentNullException(nameof(context));
		// Checked again here because CreateComponent can be called without Validate having run;
		// without it the tracker would get a null state function.
		if (GetStateFunc is null) throw this.ConfigurationException("GetStateFunc function is null");

		return new DelegateChangesTracker<TInstance, TIdentifier, TState>(context.PersistenceServiceProvider, GetStateFunc);
	}

	/// <summary>
	///   Validates the instance.
	/// </summary>
	/// <returns>The information about the validation.</returns>
	public ValidationResult Validate()
	{
		// Reports a missing state function as a validation error instead of throwing, so all
		// configuration problems can be collected together.
		return new ValidationResult(this)
			.AddError(GetStateFunc is null, "Get dump delegate is missing.");
	}
}
