namespace OverStore.Configuration.ObjectRepository.CallbackManager
{
    using System;
    using System.Collections.Generic;
    using Exceptions.Configuration;
    using Runtime.ObjectRepository.CallbackManager;
    using Runtime.PersistenceServiceProvider;

    /// <summary>
    /// Builds an <see cref="Aggregate{TInstance,TAggregate}"/> that keeps an instance's collection of
    /// items in step with the instance.
    /// </summary>
    public sealed class CollectionAggregateConfiguration<TInstance, TItem> :
        IComponentConfiguration<ICallbackManager<TInstance>>
        where TInstance : class
        where TItem : class
    {
        public Func<TInstance, IEnumerable<TItem>> GetCollectionAggregate { get; set; }

        /// <summary>
        /// Links an item to its instance before the items are saved.
        /// </summary>
        public Action<TInstance, TItem, IPersistenceServiceProvider> RestoreRelation { get; set; }

        /// <summary>
        /// When true, the items are reloaded by the reader that takes the instance as its parameter.
        /// </summary>
        public bool UseInstanceAsReloadParameter { get; set; }

        public ICallbackManager<TInstance> CreateComponent(OverStore.Runtime.OverStoreContext.IOverStoreContext context)
        {
            if (ReferenceEquals(context, null)) throw new ArgumentNullException("context");
            if (GetCollectionAggregate == null) throw this.ConfigurationException("GetCollectionAggregate is missing.");
            if (RestoreRelation == null) throw this.ConfigurationException("RestoreRelation is missing.");

            return new Aggregate<TInstance, TItem>(context.PersistenceServiceProvider, GetCollectionAggregate, null, RestoreRelation, UseInstanceAsReloadParameter);
        }
    }
}
