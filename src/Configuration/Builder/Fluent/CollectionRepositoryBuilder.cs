/*
 * Collects the five component configurations of a collection repository through a fixed chain of
 * step objects, then hands the finished configuration to the readers step the chain started from.
 * Each step class wraps the same BuilderParams instance, stores one component in it and returns
 * the next step. The order is callback manager, deferred loader, content manager, changes tracker,
 * deleted items retriever, then EndStep. EndCollectionRepository calls Complete, which builds a
 * PersistenceCollectionRepositoryConfiguration from the stored values, passes it to
 * AddCollectionRepository and returns that call's result. Because every step shares and mutates
 * one parameters object, calling a step method twice overwrites the earlier value.
 */
using System;
using OverStore.Configuration.Components;
using OverStore.Configuration.Repository;
using OverStore.Runtime.Repository.CallbackManager;
using OverStore.Runtime.Repository.CollectionRepository;
using OverStore.Runtime.Repository.CollectionRepository.ChangesTracker;
using OverStore.Runtime.Repository.CollectionRepository.ContentManager;
using OverStore.Runtime.Repository.CollectionRepository.DeletedItemsRetriever;
using OverStore.Runtime.Repository.DeferredLoader;

namespace OverStore.Configuration.Builder.Fluent
{
  /// <summary>
  /// Static generic class used as a container, so every nested step shares the TCollection and
  /// TItem type arguments and their class constraints.
  /// </summary>
  public static class CollectionRepositoryBuilder<TCollection, TItem>
    where TCollection : class
    where TItem : class
  {
    /// <summary>
    /// Mutable holder for the chosen component configurations; each property starts null and stays
    /// null when its step is given null.
    /// </summary>
    public class BuilderParams
    {
      /// <summary>
      /// Readers step the builder came from; Complete returns to it, and the constructor throws
      /// ArgumentNullException when it is null.
      /// </summary>
      private readonly OverStoreConfigurationBuilder.ReadersStep _Step;

      public BuilderParams(OverStoreConfigurationBuilder.ReadersStep step)
      {
        if (ReferenceEquals(step, null)) throw new ArgumentNullException("step");
        _Step = step;
      }

      public IComponentConfiguration<ICallbackManager<TCollection>>
        CallbackManager
      {
        get;
        set;
      }

      public IComponentConfiguration<IDeferredLoader<TCollection>>
        DeferredLoader
      {
        get;
        set;
      }

      public IComponentConfiguration<IContentManager<TCollection, TItem>>
        ContentManager
      {
        get;
        set;

      }

      public IComponentConfiguration<IChangesTracker<TCollection, TItem>>
        ChangesTracker
      {
        get;
        set;
      }

      public IComponentConfiguration<IDeletedItemsRetriever<TCollection, TItem>>
        DeletedItemsRetriever
      {
        get;
        set;
      }

      /// <summary>
      /// The object initializer copies the current property values into a new configuration, so
      /// values set on these properties afterwards do not change a configuration already built.
      /// </summary>
      private PersistenceCollectionRepositoryConfiguration<TCollection, TItem> CreateRepository()
      {
        return new PersistenceCollectionRepositoryConfiguration<TCollection, TItem>
        {
          CallbackManager = CallbackManager,
          ChangesTracker = ChangesTracker,
          ContentManager = ContentManager,
          DeferredLoader = DeferredLoader,
          DeletedItemsRetriever = DeletedItemsRetriever
        };
      }

      /// <summary>
      /// Ends the chain by passing the new configuration to AddCollectionRepository on the stored
      /// readers step and returning that call's result to the caller.
      /// </summary>
      public OverStoreConfigurationBuilder.ReadersStep Complete()
      {
        return _Step.AddCollectionRepository(CreateRepository());
      }
    }

    public class WithCallbackManagerStep
    {
      private readonly BuilderParams _Parameters;

      public WithCallbackManagerStep(BuilderParams parameters)
      {
        if (ReferenceEquals(parameters, null))
          throw new ArgumentNullException("parameters");
        _Parameters = parameters;
      }

      /// <summary>
      /// Accepts null, which NoCallback uses to leave the callback manager unset; the returned step
      /// wraps the same parameters object.
      /// </summary>
      public WithDeferredLoaderStep WithCallbackManager(
         IComponentConfiguration<ICallbackManager<TCollection>> callbackManager)
      {
        _Parameters.CallbackManager = callbackManager;
        return new WithDeferredLoaderStep(_Parameters);
      }
    }

    public class WithDeferredLoaderStep
    {
      private readonly BuilderParams _Parameters;

      public WithDeferredLoaderStep(BuilderParams parameters)
      {
        if (ReferenceEquals(parameters, null))
          throw new ArgumentNullException("parameters");
        _Parameters = parameters;
      }

      public WithContentManagerStep WithDeferredLoader(
         IComponentConfiguration<IDeferredLoader<TCollection>> deferredLoader)
      {
        _Parameters.DeferredLoader = deferredLoader;
        return new WithContentManagerStep(_Parameters);
      }
    }

    public class WithContentManagerStep
    {
      private readonly BuilderParams _Parameters;

      public WithContentManagerStep(BuilderParams parameters)
      {
        if (ReferenceEquals(parameters, null))
          throw new ArgumentNullException("parameters");
        _Parameters = parameters;
      }

      public WithChangesTrackerStep WithContentManager(
         IComponentConfiguration<IContentManager<TCollection, TItem>> contentManager)
      {
        // Unlike the other steps, this one rejects null, so a chain that goes through this method
        // always carries a content manager.
        if (ReferenceEquals(contentManager, null))
          throw new ArgumentNullException("contentManager");
        _Parameters.ContentManager = contentManager;
        return new WithChangesTrackerStep(_Parameters);
      }
    }

    public class WithChangesTrackerStep
    {
      private readonly BuilderParams _Parameters;

      public WithChangesTrackerStep(BuilderParams parameters)
      {
        if (ReferenceEquals(parameters, null))
          throw new ArgumentNullException("parameters");
        _Parameters = parameters;
      }

      public WithDeletedItemsRetrieverStep WithChangesTracker(
         IComponentConfiguration<IChangesTracker<TCollection, TItem>> changesTracker)
      {
        _Parameters.ChangesTracker = changesTracker;
        return new WithDeletedItemsRetrieverStep(_Parameters);
      }
    }

    public class WithDeletedItemsRetrieverStep
    {
      private readonly BuilderParams _Parameters;

      public WithDeletedItemsRetrieverStep(BuilderParams parameters)
      {
        if (ReferenceEquals(parameters, null))
          throw new ArgumentNullException("parameters");
        _Parameters = parameters;
      }

      public EndStep WithDeletedItemsRetriever(
         IComponentConfiguration<IDeletedItemsRetriever<TCollection, TItem>>
            deletedItemsRetriever)
      {
        _Parameters.DeletedItemsRetriever = deletedItemsRetriever;
        return new EndStep(_Parameters);
      }
    }

    public class EndStep
    {
      private readonly BuilderParams _Parameters;

      public EndStep(BuilderParams parameters)
      {
        if (ReferenceEquals(parameters, null))
          throw new ArgumentNullException("parameters");
        _Parameters = parameters;
      }

      /// <summary>
      /// Last call of the chain; it returns the readers step so the caller can keep chaining on it.
      /// </summary>
      public OverStoreConfigurationBuilder.ReadersStep EndCollectionRepository()
      {
        return _Parameters.Complete();
      }
    }
  }
}
