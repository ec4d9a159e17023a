/*
 * Collects table-mapping settings for one instance type into a single
 * TableMappingRepositoryConfiguration and then passes that configuration to a continuation
 * supplied by the caller. The Map*, TransformError, MapCollection and AddCallback methods write
 * into the configuration and return this step, so calls can be chained in any order.
 * ConfigureAttacher, ParameterlessReader and ParameterizedReader start nested builders. Each
 * nested builder's completion delegate stores its result into the same configuration and returns
 * this step, so the chain picks up where it left off. EndTableMapping hands the configuration to
 * the continuation and returns its TNext, so it belongs at the end of the chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.ObjectRepository;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Configuration.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.ObjectRepository.CallbackManager;
using OverStore.Runtime.ObjectRepository.Depot.IdentifierGenerator;
using OverStore.Runtime.ObjectRepository.ErrorTransformer;
using OverStore.Runtime.ObjectRepository.Reader;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.Builder.Fluent
{
    /// <summary>
    /// TNext is whatever the continuation produces, so this step can sit inside an enclosing
    /// builder and give control back to it when mapping ends.
    /// </summary>
    public class TableMappingRepositoryStep<TInstance, TIdentifier, TNext> where TInstance : class
    {
        /// <summary>
        /// Held by reference and shared with the completion lambdas of the nested builders, so
        /// every path writes into one configuration object.
        /// </summary>
        private readonly TableMappingRepositoryConfiguration<TInstance, TIdentifier> _Param;
        /// <summary>
        /// Called only by EndTableMapping, with _Param as its argument.
        /// </summary>
        private readonly Func<TableMappingRepositoryConfiguration<TInstance, TIdentifier>, TNext> _OnCompleted;

        public TableMappingRepositoryStep(TableMappingRepositoryConfiguration<TInstance, TIdentifier> parameters, Func<TableMappingRepositoryConfiguration<TInstance, TIdentifier>, TNext> onCompleted)
        {
            // Both arguments are checked here because the other methods use _Param and
            // _OnCompleted without checking them again.
            if (ReferenceEquals(parameters, null))
                throw new ArgumentNullException("parameters");

            if (ReferenceEquals(onCompleted, null))
                throw new ArgumentNullException("onCompleted");

            _Param = parameters;
            _OnCompleted = onCompleted;
        }

        /// <summary>
        /// Nothing stops this from being called more than once; each call runs the continuation
        /// again with the same configuration object.
        /// </summary>
        public TNext EndTableMapping()
        {
            return _OnCompleted(_Param);
        }

        /// <summary>
        /// Passes all four arguments to the configuration unchanged and checks none of them here;
        /// any validation is left to the configuration's MapKey.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapKey(string name, Func<TInstance, TIdentifier> getValue, Action<TInstance, TIdentifier> setValue, IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> generator)
        {
            _Param.MapKey(name, getValue, setValue, generator);

            return this;
        }

        /// <summary>
        /// Same shape as MapKey, but forwards to the configuration's MapDbGeneratedKey, again
        /// without checking any argument here.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapDbGeneratedKey(string name, Func<TInstance, TIdentifier> getValue, Action<TInstance, TIdentifier> setValue, IComponentConfiguration<IIdentifierGenerator<TInstance, TIdentifier>> generator)
        {
            _Param.MapDbGeneratedKey(name, getValue, setValue, generator);

            return this;
        }

        /// <summary>
        /// Adds scalar mapping rule which allows specification of custom error message when instance provider returns null.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapScalarValue<TValue>(string columName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue, string errorMessage)
        {
            // An empty column name is rejected like a null one, and both throw
            // ArgumentNullException; errorMessage is not checked and may be null.
            if (string.IsNullOrEmpty(columName))
                throw new ArgumentNullException("columName");

            if (ReferenceEquals(getValue, null))
                throw new ArgumentNullException("getValue");

            if (ReferenceEquals(setValue, null))
                throw new ArgumentNullException("setValue");

            _Param.MapScalarValue(columName, getValue, setValue, errorMessage);

            return this;
        }

        /// <summary>
        /// Unlike the overload above, this one does no checks of its own and calls the
        /// configuration's three-argument MapScalarValue.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapScalarValue<TValue>(string columName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue)
        {
            _Param.MapScalarValue(columName, getValue, setValue);

            return this;
        }

        /// <summary>
        /// Adds scalar mapping rule which allows specification of custom error message when instance provider returns null.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapNullableScalarValue<TValue>(string columName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue, string errorMessage)
        {
            // Same checks as the four-argument MapScalarValue before forwarding to
            // MapNullableScalarValue; errorMessage is passed through without a check.
            if (string.IsNullOrEmpty(columName))
                throw new ArgumentNullException("columName");

            if (ReferenceEquals(getValue, null))
                throw new ArgumentNullException("getValue");

            if (ReferenceEquals(setValue, null))
                throw new ArgumentNullException("setValue");

            _Param.MapNullableScalarValue(columName, getValue, setValue, errorMessage);

            return this;
        }

        /// <summary>
        /// No local checks here; the arguments go straight to the configuration's three-argument
        /// overload.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapNullableScalarValue<TValue>(string columName, Func<TInstance, TValue> getValue, Action<TInstance, TValue> setValue)
        {
            _Param.MapNullableScalarValue(columName, getValue, setValue);

            return this;
        }

        /// <summary>
        /// Adds reference mapping rule which allows specification of custom error message when instance provider returns null.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapReference<TReference, TReferenceIdentifier>(
            string columnName,
            Func<TInstance, TReference> getValue,
            Action<TInstance, TReference> setValue,
            string errorMessage) where TReference : class
        {
            // TReferenceIdentifier cannot be inferred from any parameter, so callers must supply
            // both type arguments explicitly.
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentNullException("columnName");

            if (ReferenceEquals(getValue, null))
                throw new ArgumentNullException("getValue");

            if (ReferenceEquals(setValue, null))
                throw new ArgumentNullException("setValue");

            _Param.MapReference<TReference, TReferenceIdentifier>(columnName, getValue, setValue, errorMessage);

            return this;
        }

        /// <summary>
        /// Skips the checks done by the overload above and passes null as errorMessage to the
        /// configuration's four-argument MapReference.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapReference<TReference, TReferenceIdentifier>(
            string columnName,
            Func<TInstance, TReference> getValue,
            Action<TInstance, TReference> setValue) where TReference : class
        {
            _Param.MapReference<TReference, TReferenceIdentifier>(columnName, getValue, setValue, null);

            return this;
        }

        /// <summary>
        /// Adds reference mapping rule which allows specification of custom error message when instance provider returns null.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapNullableReference<TReference, TReferenceIdentifier>(
            string columnName,
            Func<TInstance, TReference> getValue,
            Action<TInstance, TReference> setValue,
            string errorMessage) where TReference : class
        {
            // Same three checks as MapReference; an empty column name also throws
            // ArgumentNullException.
            if (string.IsNullOrEmpty(columnName))
                throw new ArgumentNullException("columnName");

            if (ReferenceEquals(getValue, null))
                throw new ArgumentNullException("getValue");

            if (ReferenceEquals(setValue, null))
                throw new ArgumentNullException("setValue");

            _Param.MapNullableReference<TReference, TReferenceIdentifier>(columnName, getValue, setValue, errorMessage);

            return this;
        }

        /// <summary>
        /// Passes null as errorMessage and does none of the argument checks done by the overload
        /// above.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapNullableReference<TReference, TReferenceIdentifier>(string columnName,
            Func<TInstance, TReference> getValue,
            Action<TInstance, TReference> setValue) where TReference : class
        {
            _Param.MapNullableReference<TReference, TReferenceIdentifier>(columnName, getValue, setValue, null);

            return this;
        }

        /// <summary>
        /// Maps a property of instance which stores 1:N relation.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> MapCollection<TItem>(Func<TInstance, IEnumerable<TItem>> getCollection,
            Action<TInstance, TItem, IPersistenceServiceProvider> restoreRelation,
            bool useInstanceAsParameterForCollectionReloading)
            where TItem : class
        {
            // Only the two delegates are required; the bool is copied as it is into
            // UseInstanceAsReloadParameter.
            if (ReferenceEquals(getCollection, null))
                throw new ArgumentNullException("getCollection");

            if (ReferenceEquals(restoreRelation, null))
                throw new ArgumentNullException("restoreRelation");

            // The collection mapping is not stored as a column mapping. It is built as a
            // CollectionAggregateConfiguration and handed to WithCallbackManager.
            _Param.WithCallbackManager(new CollectionAggregateConfiguration<TInstance, TItem>
                                       {
                                           GetCollectionAggregate = getCollection,
                                           UseInstanceAsReloadParameter =
                                               useInstanceAsParameterForCollectionReloading,
                                           RestoreRelation = restoreRelation
                                       });

            return this;
        }

        /// <summary>
        /// Traps a persistence exception and replaces it with specified text message.
        /// </summary>
        /// <param name="resultingMessage">The message to be used if pattern is recognized.</param>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> TransformError<TException>(
            string pattern,
            MessageMatchType matchType,
            string resultingMessage) where TException : Exception
        {
            // Only resultingMessage is checked here, and an empty one throws
            // ArgumentNullException; pattern may be null or empty and is forwarded with matchType.
            if (string.IsNullOrEmpty(resultingMessage))
                throw new ArgumentNullException("resultingMessage");

            _Param.TransformError<TException>(pattern, matchType, resultingMessage);

            return this;
        }

        /// <summary>
        /// Adds callback method on per instance basis (not per manager).
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> AddCallback(
            Func<TInstance, PersistenceOperation, IPersistenceServiceProvider, bool> callback)
        {
            // A null callback is rejected here, before the configuration's Callback is called.
            if (ReferenceEquals(callback, null))
                throw new ArgumentNullException("callback");

            _Param.Callback(callback);

            return this;
        }

        /// <summary>
        /// Adds callback method on per instance basis (not per manager). Only the persistence operation of persisting instance is passed, the IPersistence service is ignored.
        /// </summary>
        public TableMappingRepositoryStep<TInstance, TIdentifier, TNext> AddCallback(
            Func<TInstance, PersistenceOperation, bool> callback)
        {
            if (ReferenceEquals(callback, null))
                throw new ArgumentNullException("callback");

            // Wraps the two-argument callback in a three-argument lambda that ignores the provider
            // and returns the callback's bool unchanged.
            _Param.Callback((entity, operation, provider) => callback(entity, operation));

            return this;
        }

        /// <summary>
        /// The nested attacher builder gets an OnCompleted delegate that captures this step.
        /// </summary>
        public AttacherBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.IdentifierProvider ConfigureAttacher()
        {
            return new AttacherBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.IdentifierProvider(
                new AttacherBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.Parameters
                {
                    OnCompleted = x =>
                                  {
                                      // Stores the finished attacher configuration, then returns
                                      // this step so the fluent chain continues.
                                      _Param.WithAttacher(x);

                                      return this;
                                  }
                });
        }

        /// <summary>
        /// Sets a parameterless reader.
        /// </summary>
        /// <param name="useResultsetForObjectConstruction">
        /// Should object constructor components use a result-set to construct an instance.
        /// </param>
        public ParameterlessReaderBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.SetCommandStep ParameterlessReader(
            bool useResultsetForObjectConstruction)
        {
            // The reader builder's completion assigns ParameterlessReader, so calling this method
            // a second time replaces the first reader instead of adding another.
            return new ParameterlessReaderBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.SetCommandStep(
                new ParameterlessReaderBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.Params(
                    r =>
                    {
                        _Param.ParameterlessReader = r;

                        return this;
                    })
                {
                    // Copied into the nested builder's parameters; this step does not read it.
                    UseResultsetForObjectConstruction = useResultsetForObjectConstruction
                });
        }

        /// <summary>
        /// Registers a parameterized reader.
        /// </summary>
        /// <param name="useResultsetForObjectConstruction">
        /// Should object constructor components use a result-set to construct an instance.
        /// </param>
        public ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.
            SetCommandStep ParameterizedReader<TParameter>(
            bool useResultsetForObjectConstruction) where TParameter : class
        {
            return new ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.SetCommandStep(
                new ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, TableMappingRepositoryStep<TInstance, TIdentifier, TNext>>.Param(
                    r =>
                    {
                        // Appends instead of replacing, and treats a null list as empty. For
                        // example, with two readers already stored, a third completion stores a
                        // new three-item list. ToList materializes the result, so the stored value
                        // is a concrete list rather than a deferred Concat over the previous
                        // sequence.
                        _Param.ParameterizedReaders = (_Param.ParameterizedReaders ?? Enumerable.Empty<IComponentConfiguration<IReader<TInstance, TIdentifier>>>()).Concat(new IComponentConfiguration<IReader<TInstance, TIdentifier>>[] {r}).ToList();

                        return this;
                    })
                {
                    UseResultsetForObjectConstruction = useResultsetForObjectConstruction
                });
        }
    }
}
