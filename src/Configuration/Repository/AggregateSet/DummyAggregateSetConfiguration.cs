/*
 * Binds the aggregate set interface to DummyAggregateSet through SingletonConfiguration and adds
 * no members of its own.
 */
using OverStore.Configuration.ComponentModel;
using OverStore.Runtime.Repository.AggregateSet;

namespace OverStore.Configuration.Repository.AggregateSet
{
    public sealed class DummyAggregateSetConfiguration<TInstance> : SingletonConfiguration<IAggregateSet<TInstance>, DummyAggregateSet<TInstance>> where TInstance : class
    {
    }
}
