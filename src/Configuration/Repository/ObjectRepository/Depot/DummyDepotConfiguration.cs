/*
 * Supplies DummyDepot as an int-keyed depot for TInstance through SingletonConfiguration and adds
 * no behavior of its own.
 */
using OverStore.Configuration.ComponentModel;
using OverStore.Runtime.Repository.ObjectRepository.Depot;

namespace OverStore.Configuration.Repository.ObjectRepository.Depot
{
    public sealed class DummyDepotConfiguration<TInstance> : SingletonConfiguration<IDepot<TInstance, int>, DummyDepot<TInstance>>
        where TInstance : class
    {
    }
}
