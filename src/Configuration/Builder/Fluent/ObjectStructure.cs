using System;
using System.Collections.Generic;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Runtime.ObjectRepository.CallbackManager;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.Builder.Fluent
{
    /// <summary>
    /// Fluent chain describing the objects an instance is composed of: collections of items kept
    /// in step with it and references loaded and saved with it. Each part becomes a callback
    /// manager, and the list is handed to the continuation.
    /// </summary>
    public static class ObjectStructure<TInstance, TNextStep>
        where TInstance : class
    {
        public class Params
        {
            private readonly Func<IEnumerable<IComponentConfiguration<ICallbackManager<TInstance>>>, TNextStep> _OnCompleted;
            private readonly List<IComponentConfiguration<ICallbackManager<TInstance>>> _Callbacks = new List<IComponentConfiguration<ICallbackManager<TInstance>>>();

            public Params(Func<IEnumerable<IComponentConfiguration<ICallbackManager<TInstance>>>, TNextStep> onCompleted)
            {
                if (ReferenceEquals(onCompleted, null))
                    throw new ArgumentNullException("onCompleted");

                _OnCompleted = onCompleted;
            }

            internal List<IComponentConfiguration<ICallbackManager<TInstance>>> Callbacks
            {
                get { return _Callbacks; }
            }

            public TNextStep Complete()
            {
                return _OnCompleted(_Callbacks);
            }
        }

        public class ObjectStructureStep
        {
            private readonly Params _Parameters;

            public ObjectStructureStep(Params parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// Adds a collection of items that is saved, loaded and deleted with the instance.
            /// </summary>
            public ObjectStructureStep Collection<TItem>(Func<TInstance, IEnumerable<TItem>> getCollection,
                Action<TInstance, TItem, IPersistenceServiceProvider> restoreRelation,
                bool useInstanceAsParameterForCollectionReloading)
                where TItem : class
            {
                if (ReferenceEquals(getCollection, null))
                    throw new ArgumentNullException("getCollection");
                if (ReferenceEquals(restoreRelation, null))
                    throw new ArgumentNullException("restoreRelation");

                _Parameters.Callbacks.Add(new CollectionAggregateConfiguration<TInstance, TItem>
                {
                    GetCollectionAggregate = getCollection,
                    RestoreRelation = restoreRelation,
                    UseInstanceAsReloadParameter = useInstanceAsParameterForCollectionReloading
                });
                return this;
            }

            /// <summary>
            /// Adds a referenced object that is loaded, added, deleted and saved with the instance.
            /// </summary>
            public ObjectStructureStep Reference<TReference>(Func<TInstance, TReference> getReference)
                where TReference : class
            {
                if (ReferenceEquals(getReference, null))
                    throw new ArgumentNullException("getReference");

                _Parameters.Callbacks.Add(new DelegateCallbackManagerConfiguration<TInstance>().Reference(getReference));
                return this;
            }

            public TNextStep EndHierarchy()
            {
                return _Parameters.Complete();
            }
        }
    }
}
