/*
 * A change tracker whose per-instance state comes from a caller-supplied delegate, which is given
 * to ChangesTrackerBase through GetObjectStateCore.
 */
using System;
using System.Globalization;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.ChangesTracker
{
    public sealed class DelegateChangesTracker<TInstance, TIdentifier, TState> : ChangesTrackerBase<TInstance, TIdentifier, TState> where TInstance : class
        where TState : IEquatable<TState>
    {
        private readonly Func<TInstance, TState> _GetState;

        public DelegateChangesTracker(IPersistenceServiceProvider provider, Func<TInstance, TState> getState)
            : base(provider)
        {
            // Checked at construction so that GetObjectStateCore can call the delegate without a
            // check.
            if (ReferenceEquals(getState, null))
                throw new ArgumentNullException("getState");

            _GetState = getState;
        }

        protected override TState GetObjectStateCore(TInstance instance)
        {
            try
            {
                return _GetState(instance);
            }
            catch (Exception ex)
            {
                // Any exception thrown by the delegate is rethrown as a
                // PersistingRuntimeException. The message names TInstance, and the original
                // exception becomes the inner exception.
                throw new PersistingRuntimeException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "Changes Tracker error: getting changes state of instance of type {0} failed.", typeof(TInstance)),
                    ex);
            }
        }
    }
}
