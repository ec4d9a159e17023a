using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Configuration.Components;
using OverStore.Configuration.ObjectRepository;
using OverStore.Configuration.ObjectRepository.Attacher;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Runtime.ObjectRepository.Attacher;
using OverStore.Runtime.ObjectRepository.CallbackManager;
using OverStore.Runtime.ObjectRepository.Depot;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Sql.TableSchema;

namespace OverStore.Configuration.Builder.Fluent {
    /// <summary>
    /// Extensions of the <see cref="ObjectRepositoryBuilder{TInstance,TIdentifier}"/> class
    /// and it's inner classes involved in the fluent configuration.
    /// </summary>
    public static class ObjectRepositoryExtensions {
        /// <summary>
        /// Ends the configuration of an object repository with no changes tracking, no error transforming
        /// and no attaching support, and adds it to the configuration.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static OverStoreConfigurationBuilder.RepositoryStep EndObjectRepository
            <TInstance,
                TIdentifier>(
            this ObjectRepositoryBuilder<TInstance, TIdentifier>.ChangesTrackerStep step)
            where TInstance : class {
            // ReferenceEquals is used so that an overloaded == on the step type cannot change the
            // null check; the same pattern guards every method in this class.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The shortcuts run in the fixed builder order: changes tracker, then error
            // transformer, then attacher, then ending. Each call returns the type that the next
            // call needs, so the order cannot be changed.
            return
                step
                    .NoChangesTracking()
                    .NoErrorTransforming()
                    .NoAttachingSupport()
                    .EndObjectRepository();
        }

        /// <summary>
        /// Ends the configuration of an object repository and adds it to the configuration.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static OverStoreConfigurationBuilder.RepositoryStep EndObjectRepository
            <TInstance,
                TIdentifier>(
            this ObjectRepositoryBuilder<TInstance, TIdentifier>.ErrorTransformerStep step)
            where TInstance : class {
            // This overload starts one stage later than the one above, because the changes tracker
            // is already chosen, so it begins with the error transformer.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // Only the two remaining stages are filled with "none" before the repository is ended.
            return
                step
                    .NoErrorTransforming()
                    .NoAttachingSupport()
                    .EndObjectRepository();
        }

        /// <summary>
        /// Adds support for your own objects.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.CallbackManagerStep CustomClassRepository
            <TInstance,
                TIdentifier>(this OverStoreConfigurationBuilder.RepositoryStep step)
            where TInstance : class {
            // Any misuse is reported here, before a builder parameters object is created from the
            // step.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The parameters carry the repository step, so the chain that starts here can add the
            // finished repository back to it later.
            var parameters = new ObjectRepositoryBuilder<TInstance, TIdentifier>.BuilderParameters(step);
            // Every custom class repository begins at the callback manager stage. The later stages
            // are reached only through the types that each step returns.
            return
                new ObjectRepositoryBuilder<TInstance, TIdentifier>.CallbackManagerStep(parameters);
        }

        /// <summary>
        /// Sets a redirect repository.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <typeparam name="TRedirectToInstance">
        /// The type of the instance that is used to redirect to.
        /// It is required that this type implements the <typeparamref name="TInstance"/> type.
        /// </typeparam>
        /// <typeparam name="TRedirectToIdentifier">
        /// The type of the identifier that is used to redirect to.
        /// The same restriction is applied here as to instances, only with the <typeparamref name="TIdentifier"/> type.
        /// </typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static OverStoreConfigurationBuilder.RepositoryStep SetRedirect
            <TInstance,
                TIdentifier,
                TRedirectToInstance,
                TRedirectToIdentifier>(this OverStoreConfigurationBuilder.RepositoryStep step)
            where TInstance : class
            where TRedirectToInstance : class, TInstance
            where TRedirectToIdentifier : TIdentifier {
            // SetRedirect adds a whole repository in a single call and returns the same
            // RepositoryStep, so nothing further is configured for this type.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The generic constraints make sure the redirect types derive from TInstance and
            // TIdentifier. The compiler rejects a mismatched redirect, so there is no runtime
            // check.
            return
                step
                    .AddRepository
                    (new RedirectObjectRepositoryConfiguration
                        <TInstance, TIdentifier, TRedirectToInstance, TRedirectToIdentifier>());
        }

        /// <summary>
        /// Maps an object to a table.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static TableMappingRepositoryStep
            <TInstance,
                TIdentifier,
                OverStoreConfigurationBuilder.RepositoryStep>
            MapClassToTable
                <TInstance,
                    TIdentifier>(this OverStoreConfigurationBuilder.RepositoryStep step, string tableName)
            where TInstance : class {
            // The step is validated before the table name, so a null step is reported first even
            // when the name is bad as well.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // An empty table name is rejected with ArgumentNullException as well, not
            // ArgumentException, so callers catching errors see the same type for null and for
            // empty.
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentNullException("tableName");

            // Only the table name is set here. The rest of the table mapping configuration is
            // filled in by the returned step.
            var parameter = new TableMappingRepositoryConfiguration<TInstance, TIdentifier> {Table = tableName};

            // The callback defers AddRepository until the table mapping chain is finished. Nothing
            // is added to the configuration if that chain is never completed.
            return
                new TableMappingRepositoryStep
                    <TInstance,
                        TIdentifier,
                        OverStoreConfigurationBuilder.RepositoryStep>(parameter, r => step.AddRepository(r));
        }

        /// <summary>
        /// Configures the commands that OverStore will execute against
        /// a database to create, read, update and delete instances of this class.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="performDeleteAsUpdate">
        /// A value indicating whether DELETE should be performed as 'soft-deleting',
        /// that is, setting a value at the 'deleted' column.
        /// </param>
        /// <param name="table">The description of the table.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.ChangesTrackerStep CommandsFromTable
            <TInstance, TIdentifier>(
            this ObjectRepositoryBuilder<TInstance, TIdentifier>.CommandsStep step,
            bool performDeleteAsUpdate,
            Table table)
            where TInstance : class {
            // The step is validated first, then the table.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // A table description is needed because the whole command set is derived from it.
            if (ReferenceEquals(table, null))
                throw new ArgumentNullException("table");

            // When performDeleteAsUpdate is true, DELETE is carried out as an update of the
            // 'deleted' column, as the parameter docs say; the table then needs such a column.
            return step.WithCommands(Component.CommandSet.FromTable(table, performDeleteAsUpdate));
        }

        /// <summary>
        /// Sets no component that OverStore will use
        /// to manage callbacks between an instance and an object repository.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.DeferredLoaderStep NoCallback
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.CallbackManagerStep step)
            where TInstance : class {
            // The method exists to name an explicit choice of "no callback manager".
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // Null stands for "no callback manager"; WithCallback is expected to accept it.
            return step.WithCallback(null);
        }

        /// <summary>
        /// Configures the structure of your objects contructing composite objects. 
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectStructure<TInstance, ObjectRepositoryBuilder<TInstance, TIdentifier>.DeferredLoaderStep>.
            ObjectStructureStep Hierarchy<TInstance, TIdentifier>(
            this
                ObjectRepositoryBuilder<TInstance, TIdentifier>.CallbackManagerStep step)
            where TInstance : class {
            // The ObjectStructure builder collects the callbacks of the hierarchy and hands them
            // to the delegate below when it is finished.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // If the hierarchy gives no callbacks, either null or an empty sequence, the result is
            // the same as NoCallback. A composite manager is built only when there is at least one
            // callback.
            var parameters =
                new ObjectStructure<TInstance, ObjectRepositoryBuilder<TInstance, TIdentifier>.DeferredLoaderStep>.
                    Params
                    (callbacks =>
                        callbacks != null && callbacks.Count() > 0 ?
                        step.WithCallback
                            (new CompositeCallbackManagerConfiguration<TInstance> {
                                Callbacks = callbacks.ToList()
                            })
                        :
                        step.NoCallback());
            // Nothing is applied to the step until the returned structure step completes and calls
            // the delegate.
            return new ObjectStructure<TInstance, ObjectRepositoryBuilder<TInstance, TIdentifier>.DeferredLoaderStep>.ObjectStructureStep(parameters);
        }

        /// <summary>
        /// Configures a depot that will be the cache component of the object repository.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="depot">The configuration of the depot component.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.MapperStep WithDepot
            <TInstance,
                TIdentifier>(
            this ObjectRepositoryBuilder<TInstance, TIdentifier>.CallbackManagerStep step,
            IComponentConfiguration<IDepot<TInstance, TIdentifier>> depot)
            where TInstance : class {
            // Choosing a depot directly from the callback stage skips two stages: no callback
            // manager is set and loading is eager.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // These calls must come in this order, because each one returns the step type that the
            // next call is defined on.
            return
                step
                    .NoCallback()
                    .EagerLoading()
                    .WithDepot(depot);
        }

        /// <summary>
        /// Sets no deferred loader, so the data of instances is loaded eagerly.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep EagerLoading
            <TInstance, TIdentifier>(
            this ObjectRepositoryBuilder<TInstance, TIdentifier>.DeferredLoaderStep step)
            where TInstance : class {
            // A null deferred loader means loading is eager. No lazy loading component is set up.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The null is forwarded as is. The depot stage that comes next does not depend on a
            // loader.
            return step.WithDeferredLoader(null);
        }

        /// <summary>
        /// Sets no callback manager and no deferred loader object that is responsible for eager loading.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep EagerLoading
            <TInstance, TIdentifier>(
            this ObjectRepositoryBuilder<TInstance, TIdentifier>.CallbackManagerStep step)
            where TInstance : class {
            // This is a shortcut from the callback stage. It combines NoCallback and the deferred
            // loader overload of EagerLoading.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // NoCallback returns a DeferredLoaderStep, so this call resolves to the other
            // EagerLoading overload and not to itself.
            return
                step
                    .NoCallback()
                    .EagerLoading();
        }

        /// <summary>
        /// Sets no changes tracking for the instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.ErrorTransformerStep NoChangesTracking
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ChangesTrackerStep step)
            where TInstance : class {
            // Null stands for "no changes tracker".
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The repository then has no tracker component for telling whether an instance
            // changed.
            return step.WithChangesTracker(null);
        }

        /// <summary>
        /// Configures changes tracker using a delegate.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <typeparam name="TDump">The type of the dump of instance's values.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="getDump">The delegate that provides instances' values.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.ErrorTransformerStep TrackChangesUsingDump
            <TInstance, TIdentifier, TDump>(
            this ObjectRepositoryBuilder<TInstance, TIdentifier>.ChangesTrackerStep step,
            Func<TInstance, TDump> getDump)
            where TInstance : class
            where TDump : IEquatable<TDump> {
            // Both arguments are checked here, before any component configuration is built.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // The dump delegate is stored and called later. A null delegate is rejected now
            // instead of failing at that later call.
            if (ReferenceEquals(getDump, null))
                throw new ArgumentNullException("getDump");

            // TDump must implement IEquatable so that dumps can be compared by value when changes
            // are tracked.
            return step.WithChangesTracker(Component.InstanceChangesTracker.Delegate<TInstance, TIdentifier, TDump>(getDump));
        }

        /// <summary>
        /// Sets no object error transformer which will transform an exception to a more appropriate type
        /// when an action involving the instance failed.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.AttacherStep NoErrorTransforming
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ErrorTransformerStep step)
            where TInstance : class {
            // Null stands for "no error transformer", so exceptions are not transformed into
            // another type.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The result is the attacher stage, which is the last stage to choose before the
            // repository ends.
            return step.WithErrorTransforming(null);
        }

        /// <summary>
        /// Starts configuring of an attacher component.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>Returns an identifier provider builder that is used to set up how the attacher
        /// is getting or generating an identifier.</returns>
        public static AttacherBuilder<TInstance, TIdentifier, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.
            IdentifierProvider ConfigureAttacher
                <TInstance,
                    TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.AttacherStep step)
            where TInstance : class {
            // The attacher builder starts at its identifier provider stage. The attacher is given
            // to the repository only when that builder completes.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // OnCompleted passes the finished attacher configuration to WithAttacher. If the
            // attacher builder is never completed, the repository never reaches its end step.
            return
                new AttacherBuilder<TInstance, TIdentifier, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.
                    IdentifierProvider
                    (new AttacherBuilder<TInstance, TIdentifier, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.
                         Parameters {
                             OnCompleted = a => step.WithAttacher(a)
                         });
        }

        /// <summary>
        /// Starts configuring of an attacher component - its identifier provider.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>Returns an identifier provider builder that is used to set up how the attacher
        /// is getting or generating an identifier.</returns>
        public static AttacherBuilder<TInstance, TIdentifier, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.
            IdentifierProvider ConfigureAttacher
                <TInstance,
                    TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ErrorTransformerStep step)
            where TInstance : class {
            // This skips the error transformer stage by setting no transformer, then starts the
            // attacher builder.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // NoErrorTransforming returns an AttacherStep, so ConfigureAttacher resolves to the
            // AttacherStep overload.
            return
                step
                    .NoErrorTransforming()
                    .ConfigureAttacher();
        }

        /// <summary>
        /// Starts configuring of an attacher component - its identifier provider.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>Returns an identifier provider builder that is used to set up how the attacher
        /// is getting or generating an identifier.</returns>
        public static AttacherBuilder<TInstance, TIdentifier, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.
            IdentifierProvider ConfigureAttacher
                <TInstance,
                    TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ChangesTrackerStep step)
            where TInstance : class {
            // This skips both the tracker and the transformer stages before the attacher builder
            // starts.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The calls must stay in stage order, tracker then transformer, because each returns
            // the type the next call needs.
            return
                step
                    .NoChangesTracking()
                    .NoErrorTransforming()
                    .ConfigureAttacher();
        }

        /// <summary>
        /// Sets an attacher which uses an extraction delegate that can extract an identifier from an
        /// instance.It uses that identifier for both attaching and saving.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="extractIdentifier">The delegate that extracts an identifier from an instance.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep ByIdentifierAttaching
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.AttacherStep step,
                             Func<TInstance, TIdentifier> extractIdentifier)
            where TInstance : class {
            // Both arguments are validated at configuration time. extractIdentifier itself is
            // called later, each time attach info is needed.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // The delegate is captured in the closure below, so it must not be null.
            if (ReferenceEquals(extractIdentifier, null))
                throw new ArgumentNullException("extractIdentifier");

            // The closure is kept in the attacher configuration and runs for each instance that is
            // attached.
            return step.WithAttacher
                (new DelegateAttacherConfiguration
                    <TInstance, TIdentifier> {
                    ProvideAttachInfo = (instance, provider, attachInfo) => {
                        // The extracted identifier is used both to attach the instance and to save
                        // it.
                        var id = extractIdentifier(instance);
                        attachInfo.Identifier = id;
                        // An identifier equal to default(TIdentifier) marks the instance as new;
                        // for example, an int identifier of 0, or Guid.Empty, means the instance
                        // is treated as not yet stored. For a reference type identifier, the
                        // default value is null.
                        attachInfo.IsInstanceNew = EqualityComparer<TIdentifier>.Default.Equals(id, default(TIdentifier));
                        // Data is always reported as changed, so the attacher never decides that
                        // an instance can be skipped as unchanged.
                        attachInfo.AreInstanceDataChanged = true;
                        // GenerateNewIdentifier is always set to true, whether the instance is new
                        // or not.
                        attachInfo.GenerateNewIdentifier = true;
                    }
                });
        }

        /// <summary>
        /// Sets an attacher which uses an extraction delegate that can extract an identifier from an
        /// instance and its persistence service provider.It uses that identifier for both attaching
        /// and saving.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="extractIdentifier">The delegate that extracts an identifier from an instance.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep ByIdentifierAttaching
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.AttacherStep step,
                             Func<TInstance, IPersistenceServiceProvider, TIdentifier> extractIdentifier)
            where TInstance : class {
            // This overload passes the persistence service provider to the extraction delegate.
            // Otherwise its checks match the overload above.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // The delegate is captured in the closure below, so it must not be null.
            if (ReferenceEquals(extractIdentifier, null))
                throw new ArgumentNullException("extractIdentifier");

            // The provider is given to the closure at attach time, not at configuration time.
            return step.WithAttacher
                (new DelegateAttacherConfiguration
                    <TInstance, TIdentifier> {
                    ProvideAttachInfo = (instance, provider, attachInfo) => {
                        // The provider lets the delegate find the identifier through persistence
                        // services, not only from the instance.
                        var id = extractIdentifier(instance,provider);
                        attachInfo.Identifier = id;
                        // As above, a default identifier means a new instance. For example, an int
                        // identifier of 0 counts as new.
                        attachInfo.IsInstanceNew = EqualityComparer<TIdentifier>.Default.Equals(id, default(TIdentifier));
                        // GenerateNewIdentifier and AreInstanceDataChanged are both always true,
                        // as in the other overload; the order of these two assignments does not
                        // matter.
                        attachInfo.GenerateNewIdentifier = true;
                        attachInfo.AreInstanceDataChanged = true;
                    }
                });
        }

        /// <summary>
        /// Sets an attacher which uses an extraction delegate that can extract an identifier from an
        /// instance.It uses that identifier for both attaching and saving.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="extractIdentifier">The delegate that extracts an identifier from an instance.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep ByIdentifierAttaching
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ErrorTransformerStep step,
                            Func<TInstance, TIdentifier> extractIdentifier)
            where TInstance : class {
            // This is a shortcut from the error transformer stage. Both arguments are checked here
            // so that an error names this call.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            if (ReferenceEquals(extractIdentifier, null))
                throw new ArgumentNullException("extractIdentifier");

            // NoErrorTransforming returns an AttacherStep, so this call resolves to the
            // AttacherStep overload.
            return
                step
                    .NoErrorTransforming()
                    .ByIdentifierAttaching(extractIdentifier);
        }

        /// <summary>
        /// Sets an attacher which uses an extraction delegate that can extract an identifier from an
        /// instance.It uses that identifier for both attaching and saving.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="extractIdentifier">The delegate that extracts an identifier from an instance.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep ByIdentifierAttaching
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ChangesTrackerStep step,
                            Func<TInstance, TIdentifier> extractIdentifier)
            where TInstance : class {
            // This is a shortcut from the changes tracker stage. Both arguments are checked before
            // any stage is set.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            if (ReferenceEquals(extractIdentifier, null))
                throw new ArgumentNullException("extractIdentifier");

            // Tracker and transformer are set to none in stage order before the attacher is set.
            return
                step
                    .NoChangesTracking()
                    .NoErrorTransforming()
                    .ByIdentifierAttaching(extractIdentifier);
        }

        /// <summary>
        /// Sets no attacher component which would detect if an instance is new or exists
        /// in a data storage since there is no component of this type.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep NoAttachingSupport
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.AttacherStep step)
            where TInstance : class {
            // A null attacher means there is no component to tell new instances apart from stored
            // ones.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // WithAttacher returns the end step, so nothing else can be configured after this
            // call.
            return step.WithAttacher(null);
        }

        /// <summary>
        /// Sets no attacher component which would detect if an instance is new or exists
        /// in a data storage since there is no component of this type.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep NoAttachingSupport
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ErrorTransformerStep step)
            where TInstance : class {
            // This is the same as the AttacherStep overload, reached from the transformer stage by
            // setting no transformer first.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // WithAttacher(null) is called directly instead of NoAttachingSupport; the effect is
            // the same.
            return step
                .NoErrorTransforming()
                .WithAttacher(null);
        }

        /// <summary>
        /// Sets no attacher component which would detect if an instance is new or exists
        /// in a data storage since there is no component of this type.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep NoAttachingSupport
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.ChangesTrackerStep step)
            where TInstance : class {
            // This sets none for the tracker, the transformer and the attacher in a single call.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The order is fixed by the types each step returns.
            return
                step
                    .NoChangesTracking()
                    .NoErrorTransforming()
                    .WithAttacher(null);
        }
    }
}
