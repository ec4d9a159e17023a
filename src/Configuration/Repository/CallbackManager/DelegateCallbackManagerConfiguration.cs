using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Exceptions.Configuration;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository.CallbackManager;

namespace OverStore.Configuration.Repository.CallbackManager;

/// <summary>
///   Configuration class that is used to create a persistence object callback manager.
/// </summary>
/// <typeparam name = "TInstance">Type of instance for which specified callback should be called.</typeparam>
public sealed class DelegateCallbackManagerConfiguration<TInstance>
	: IComponentConfiguration<ICallbackManager<TInstance>> where TInstance : class
{
	/// <summary>
	///   Creates a new instance of a component defined by this configuration.
	/// </summary>
	/// <param name = "context">OverStore context.</param>
	/// <returns>Returns component instance.</returns>
	public ICallbackManager<TInstance> CreateComponent(IOverStoreContext context)
	{
		// The context provides the persistence service provider that the callbacks receive.
		if (ReferenceEquals(context, null)) throw new ArgumentNullException(nameof(context));

		// The current delegate list is passed as is; it may be null if no callback was ever added.
		return
			new DelegateCallbackManager<TInstance>(
				context.PersistenceServiceProvider
				, CallbackDelegates
				);
	}

	/// <summary>
	///   Gets or sets delegates that will be invoked to specific events.
	/// </summary>
	/// <value>
	///   Callbacks which should be called on specific events.
	/// </value>
	public IEnumerable<Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool>> CallbackDelegates { get; set; }

	/// <summary>
	///   Registers a reference callback, which translates all actions to the reference persistence service.
	/// </summary>
	/// <param name = "getReference">Function that should provide assigned reference.</param>
	/// <typeparam name = "TReferenceType">Type of reference.</typeparam>
	/// <returns>Returns configuration.</returns>
	public DelegateCallbackManagerConfiguration<TInstance> Reference<TReferenceType>(Func<TInstance, TReferenceType> getReference)
		where TReferenceType : class
	{
		// The container captures the reference getter so its Callback method matches the delegate
		// signature the manager expects.
		var container = new ReferenceContainer<TReferenceType>(getReference);
		return AddCallback(container.Callback);
	}

	/// <summary>
	///   Adds a callback that should be called when specific event occurs.
	/// </summary>
	/// <param name = "callback">Callback function.</param>
	/// <returns>Returns configuration.</returns>
	public DelegateCallbackManagerConfiguration<TInstance> AddCallback(Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool> callback)
	{
		if (ReferenceEquals(callback, null)) throw new ArgumentNullException(nameof(callback));

		// Builds a new list instead of appending in place, so a sequence assigned from outside is
		// never modified. A null list is treated as empty.
		var newDelegates = (CallbackDelegates ?? Enumerable.Empty<Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool>>()).ToList();
		newDelegates.Add(callback);

		CallbackDelegates = newDelegates;

		return this;
	}

	/// <summary>
	/// Forwards the persistence operations of the owning instance to the object it references.
	/// </summary>
	private class ReferenceContainer<TReference>
		where TReference : class
	{
		public ReferenceContainer(Func<TInstance, TReference> getReference)
		{
			if (ReferenceEquals(getReference, null)) throw new ArgumentNullException(nameof(getReference));
			_GetReference = getReference;
		}

		public bool Callback(TInstance instance, PersistenceOperation operation, IPersistenceServiceProvider provider)
		{
			// The getter runs for every operation, so the current reference is used and not one
			// captured when configuring.
			var reference = _GetReference(instance);

			// A null reference is skipped, so instances without a referenced object pass through.
			if (reference != null)
			{
				// Only these five operations are forwarded; other operations such as Saved or
				// Persisting do nothing here. The reference is saved before the owner is written,
				// so the owner stores the reference's key.
				switch (operation)
				{
					case PersistenceOperation.DataLoaded:
						provider.Reload(reference);
						break;
					case PersistenceOperation.Saving:
						provider.Save(reference);
						break;
					case PersistenceOperation.MarkingAsDeleted:
						provider.MarkAsDeleted(reference);
						break;
					case PersistenceOperation.Adding:
						provider.Add(reference);
						break;
					case PersistenceOperation.AcceptingChanges:
						provider.AcceptChanges(reference);
						break;
				}
			}

			// Always returns true, so this callback never blocks the persistence operation.
			return true;
		}

		private readonly Func<TInstance, TReference> _GetReference;
	}
}
