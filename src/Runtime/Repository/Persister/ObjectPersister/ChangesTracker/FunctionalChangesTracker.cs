using System;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Storage;

namespace OverStore.Runtime.Repository.Persister.ObjectPersister.ChangesTracker
{
    /// <summary>
    /// Sets changes tracking based on user specified state definition.
    /// </summary>
    /// <typeparam name="TInstance">The persistence object type.</typeparam>
    /// <typeparam name="TIdentifier">The identifier type.</typeparam>
    /// <typeparam name="TState">The commitable state type.</typeparam>
    /// <remarks>To be able to detect the changes in object detachement, typeparam <b>TState</b> should override
    /// hashing <see cref="GetHashCode">Object.GetHashCode</see> and comparisons
    /// <see cref="Equals(Object)">Object.Equals(Object)</see>.</remarks>
    public sealed class FunctionalChangesTracker<TInstance, TIdentifier, TState> : ChangesTrackerBase<TInstance, TIdentifier, TState>
         where TInstance : class
        where TState : IEquatable<TState>
    {
        /// <summary>
        /// Produces the comparable state directly from the instance; the record getter is not used.
        /// </summary>
        private readonly Func<TInstance, TState> _GetState;

        public FunctionalChangesTracker(IPersistenceServiceProvider provider, Func<TInstance, TState> getState)
            : base(provider)
        {
            if (getState == null)
                throw new ArgumentNullException("getDump");

            _GetState = getState;
        }

        protected override TState GetObjectStateCore(TInstance instance, Func<TInstance, IRecord> getInstanceData, out IRecord instanceData)
        {
            try
            {
                // This tracker never reads the instance record, so callers always get null here.
                instanceData = null;
                return _GetState(instance);
            }
            catch (Exception ex)
            {
                // Any error from the state delegate is wrapped so callers only deal with
                // ChangesTrackerException.
                throw new ChangesTrackerException("Error occured during get change state for object.", ex);
            }
        }
    }
}
