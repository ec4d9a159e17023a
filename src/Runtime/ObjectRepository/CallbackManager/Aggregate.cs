using System;
using System.Collections.Generic;

using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Runtime.ObjectRepository.CallbackManager
{
    /// <summary>
    /// Class that hold a list of aggregate objects.
    /// </summary>
    /// <typeparam name="TInstance">The type of the instance.</typeparam>
    /// <typeparam name="TAggregate">The type of the aggregate.</typeparam>
    public class Aggregate<TInstance, TAggregate> : ICallbackManager<TInstance>
        where TInstance : class
        where TAggregate : class
    {
        /// <summary>
        /// The persistence service provider used to load the related objects.
        /// </summary>
        private readonly IPersistenceServiceProvider _Provider;

        /// <summary>
        /// The function used to retrieve the aggregate objects of the specified instance.
        /// </summary>
        private readonly Func<TInstance, IEnumerable<TAggregate>> _GetCollectionAggregate;

        /// <summary>
        /// The function used to set the aggregate objects of the specified instance.
        /// </summary>
        private readonly Action<TInstance, IEnumerable<TAggregate>> _SetCollectionAggregate;

        /// <summary>
        /// The function that will assign the relation between the aggregator instance and the
        /// specified item of the aggregate list.
        /// </summary>
        private readonly Action<TInstance, TAggregate, IPersistenceServiceProvider> _RestoreRelation;

        /// <summary>
        /// A flag that indicate if the instance should be used when calling the reload on the 
        /// persistence service provider.
        /// </summary>
        private bool _UseInstanceAsParameterForAggregateLoading;

        /// <summary>
        /// Initializes a new instance of the <see cref="Aggregate{TInstance,TAggregate}" /> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="getCollectionAggregate">The get collection aggregate.</param>
        /// <param name="setCollectionAggregate"></param>
        /// <param name="restoreRelation">The restore relation.</param>
        /// <param name="useInstanceAsParameterForAggregateLoading">if set to <c>true</c> [use instance as parameter for aggregate loading].</param>
        public Aggregate(
            IPersistenceServiceProvider provider,
            Func<TInstance, IEnumerable<TAggregate>> getCollectionAggregate,
            Action<TInstance, IEnumerable<TAggregate>> setCollectionAggregate,
            Action<TInstance, TAggregate, IPersistenceServiceProvider> restoreRelation,
            bool useInstanceAsParameterForAggregateLoading)
        {
            // setCollectionAggregate is not checked, so it may be null. Attaching then keeps the
            // original collection on the instance.
            if (ReferenceEquals(getCollectionAggregate, null))
                throw new ArgumentNullException("getCollectionAggregate");
            if (ReferenceEquals(provider, null))
                throw new ArgumentNullException("provider");
            if (ReferenceEquals(restoreRelation, null))
                throw new ArgumentNullException("restoreRelation");

            _Provider = provider;
            _GetCollectionAggregate = getCollectionAggregate;
            _SetCollectionAggregate = setCollectionAggregate;
            _RestoreRelation = restoreRelation;
            _UseInstanceAsParameterForAggregateLoading = useInstanceAsParameterForAggregateLoading;
        }

        /// <summary>
        /// Performs one of the operations defined on <see cref="PersistenceOperation" />
        /// </summary>
        /// <param name="instance">The instance that persistence is about to be performed.</param>
        /// <param name="operation">The operation to be performed.</param>
        /// <returns>This method should always return true.</returns>
        public bool Callback(TInstance instance, PersistenceOperation operation)
        {
            // A null collection means there are no children to cascade, so every operation is
            // reported as handled.
            IEnumerable<TAggregate> aggregates = _GetCollectionAggregate(instance);
            if (ReferenceEquals(aggregates, null))
                return true;

            switch (operation)
            {
                case PersistenceOperation.Loaded:
                    // With the flag set, the parent instance becomes the loading parameter, which
                    // lets the children be looked up through their owner.
                    if (_UseInstanceAsParameterForAggregateLoading)
                        _Provider.ReloadCollection<TAggregate, TInstance>(aggregates, instance);
                    else
                        _Provider.ReloadCollection(aggregates);
                    break;
                case PersistenceOperation.Adding:
                    _Provider.AddCollection(aggregates);
                    break;
                case PersistenceOperation.MarkingAsDeleted:
                    _Provider.MarkCollectionAsDeleted(aggregates);
                    break;
                // Attaching may return a different collection of attached instances. It is written
                // back only when the reference changed and a setter exists.
                case PersistenceOperation.Attaching:
                    IEnumerable<TAggregate> newAggregates = _Provider.AttachCollection(aggregates);
                    if (!ReferenceEquals(newAggregates, aggregates) && _SetCollectionAggregate != null)
                        _SetCollectionAggregate(instance, newAggregates);
                    break;
                case PersistenceOperation.Inserted:
                case PersistenceOperation.Updated:
                // Each child gets its link to the parent restored before the collection is saved,
                // so saved children point to the parent's current state or identifier. Reordering
                // these steps would save stale relations.
                case PersistenceOperation.Deleting:
                case PersistenceOperation.NotModified:
                    // Restore the relation on all elements of the aggregate collection 
                    foreach (TAggregate item in aggregates)
                    {
                        _RestoreRelation(instance, item, _Provider);
                    }

                    // Save the whole aggregate collection
                    _Provider.SaveCollection(aggregates);
                    break;
            }

            // Always true, so aggregate handling never vetoes the operation. Other operations fall
            // through the switch with no effect.
            return true;
        }
    }
}
