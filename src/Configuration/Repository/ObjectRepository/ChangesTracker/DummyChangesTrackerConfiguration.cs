/*
 * Configuration that supplies a DummyChangesTracker as the changes tracker, with all behaviour
 * inherited from SingletonConfiguration.
 */
using OverStore.Runtime.Repository.ObjectRepository.ChangesTracker;

namespace OverStore.Configuration.Repository.ObjectRepository.ChangesTracker
{
    public sealed class DummyChangesTrackerConfiguration<TInstance> : ComponentModel.SingletonConfiguration<IChangesTracker<TInstance>, DummyChangesTracker<TInstance>>
        where TInstance: class
    {
    }
}
