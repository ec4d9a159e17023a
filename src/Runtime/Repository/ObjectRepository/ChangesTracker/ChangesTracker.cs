namespace OverStore.Runtime.Repository.ObjectRepository.ChangesTracker
{
	/// <summary>
	/// Provides access to instance state change repository.
	/// </summary>
	public abstract class ChangesTracker<TInstance> : IRuntimeComponent where TInstance : class
	{
		/// <summary>
		/// Marks instance as new
		/// </summary>
		public abstract void CaptureNewInstance(TInstance instance);
		/// <summary>
		/// Marks instance as deleted
		/// </summary>
		public abstract void MarkAsDeleted(TInstance instance);
		/// <summary>
		/// Marks instance as dirty
		/// </summary>
		public abstract void MarkAsDirty(TInstance instance);
		/// <summary>
		/// Removes instance from tracker.
		/// </summary>
		public abstract void AcceptChanges(TInstance instance);
		/// <summary>
		/// Retrieves status of object
		/// </summary>
		public abstract InstanceState GetInstanceState(TInstance instance);
		/// <summary>
		/// Retrieves status of instance data and determines if instance data were changed or not.
		/// </summary>
		public abstract bool IsInstanceDataChanged(TInstance instance);
		/// <summary>
		/// Attach instance to the tracker.
		/// </summary>
		/// <param name="objectExistsInStorage">true if object exists in storage, false otherwise</param>
		/// <param name="instanceDataAreChanged">
		/// Set to force marking or clearing dirty flag on instance. Ie. when tracked instance proxy from orm is sending notification
		/// that tracked instance is going to be changed or is actually changed, then <code>instanceDataAreChanged</code> shall be set to true.
		/// if tracker manages instance changes, then <code>instanceDataAreChanged</code> shall be set to false.</param>
		public abstract void Attach(TInstance actualInstance, bool objectExistsInStorage, bool instanceDataAreChanged);
	}
}
