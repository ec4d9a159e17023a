/*
 * Extension methods that start the collection repository chain on a readers step and supply
 * ready-made choices for each step, so a typical setup reads as one fluent expression.
 * CollectionRepository creates the shared parameters object and returns the first step. Each other
 * method fills exactly one slot, either with null or with a configuration from the Component
 * factories, and returns the next step. The content manager helpers build delegate content
 * managers from two lambdas: one refills a collection from a sequence of items, the other returns
 * the items that a collection holds.
 */
using System;
using System.Collections.Generic;
using OverStore.Configuration.Components;
using OverStore.Configuration.Repository;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.Builder.Fluent
{
  public static class CollectionRepositoryExtensions
  {
    public static
       CollectionRepositoryBuilder<TCollection, TItem>.WithCallbackManagerStep
       CollectionRepository<TCollection, TItem>(
       this OverStoreConfigurationBuilder.ReadersStep step)
      where TCollection : class
      where TItem : class
    {
      // BuilderParams throws ArgumentNullException when step is null, so a null receiver fails
      // here rather than at EndCollectionRepository.
      var parameters = new
        CollectionRepositoryBuilder<TCollection, TItem>.BuilderParams(step);
      return new CollectionRepositoryBuilder<TCollection, TItem>
        .WithCallbackManagerStep(parameters);
    }

    public static
      CollectionRepositoryBuilder<TCollection, TItem>.WithDeferredLoaderStep NoCallback
      <TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithCallbackManagerStep step)
      where TCollection : class
      where TItem : class
    {
      // Passes null, leaving the callback manager unset; a null step throws
      // NullReferenceException, because this method has no argument check.
      return step.WithCallbackManager(null);
    }

    public static
      CollectionRepositoryBuilder<TCollection, TItem>.WithContentManagerStep
      EagerLoading<TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithDeferredLoaderStep step)
      where TCollection : class
      where TItem : class
    {
      // Passes null as the deferred loader configuration; like NoCallback, it does not check step
      // for null.
      return step.WithDeferredLoader(null);
    }

    /// <summary>
    /// For collections that lack ICollection members, callers supply the clear and add operations;
    /// all three arguments are checked before anything is configured.
    /// </summary>
    public static
      CollectionRepositoryBuilder<TCollection, TItem>.WithChangesTrackerStep
      DelegateContentManager<TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithContentManagerStep step,
      Action<TCollection> clearCollection, Action<TCollection, TItem> addToCollection)
      where TCollection : class, IEnumerable<TItem>
      where TItem : class
    {
      if (ReferenceEquals(step, null))
        throw new ArgumentNullException("step");
      if (ReferenceEquals(clearCollection, null))
        throw new ArgumentNullException("clearCollection");
      if (ReferenceEquals(addToCollection, null))
        throw new ArgumentNullException("addToCollection");
      // The second delegate returns the collection itself as its item sequence, which the
      // IEnumerable<TItem> constraint allows.
      return step
        .WithContentManager(Component.ContentManager.Delegate<TCollection, TItem>(
        (TCollection collection, IEnumerable<TItem> items,
        IPersistenceServiceProvider provider) =>
        {
          // Clearing first means a reload does not append to earlier contents; for items A and B,
          // the calls run clearCollection, then addToCollection(A), then addToCollection(B).
          clearCollection(collection);
          foreach (TItem item in items)
            addToCollection(collection, item);
        }, (TCollection collection,
        IPersistenceServiceProvider provider) => collection));
    }

    /// <summary>
    /// Same refill pattern as DelegateContentManager, using the Clear and Add methods of
    /// ICollection&lt;TItem&gt; directly.
    /// </summary>
    public static
      CollectionRepositoryBuilder<TCollection, TItem>.WithChangesTrackerStep
      CollectionContentManager<TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithContentManagerStep step)
      where TCollection : class, ICollection<TItem>
      where TItem : class
    {
      if (ReferenceEquals(step, null))
        throw new ArgumentNullException("step");
      return step
        .WithContentManager(Component.ContentManager.Delegate<TCollection, TItem>(
        (TCollection collection, IEnumerable<TItem> items,
        IPersistenceServiceProvider provider) =>
        {
          collection.Clear();
          foreach (TItem item in items)
            collection.Add(item);
        }, (TCollection collection,
        IPersistenceServiceProvider provider) => collection));
    }

    /// <summary>
    /// Keys each item by the identifier that the persistence service provider returns for it and
    /// reports the dictionary's Values as the items; TItemIdentifier cannot be inferred and must be
    /// given explicitly.
    /// </summary>
    public static
      CollectionRepositoryBuilder<TCollection, TItem>.WithChangesTrackerStep
      DictionaryContentManager<TCollection, TItem, TItemIdentifier>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithContentManagerStep step)
      where TCollection : class, IDictionary<TItemIdentifier, TItem>
      where TItem : class
    {
      if (ReferenceEquals(step, null))
        throw new ArgumentNullException("step");
      return step
        .WithContentManager(Component.ContentManager.Delegate<TCollection, TItem>(
        (TCollection collection, IEnumerable<TItem> items,
        IPersistenceServiceProvider provider) =>
        {
          collection.Clear();
          // For items A with id 1 and B with id 2, the dictionary becomes {1: A, 2: B}; a repeated
          // identifier makes IDictionary.Add throw ArgumentException, which stops the refill
          // partway.
          foreach (TItem item in items)
            collection.Add(
        provider.GetIdentifier<TItemIdentifier, TItem>(item).Value, item);
        }, (TCollection collection,
        IPersistenceServiceProvider provider) => collection.Values));
    }

    public static
      CollectionRepositoryBuilder<TCollection, TItem>.WithDeletedItemsRetrieverStep
      DumpChangesTracker<TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithChangesTrackerStep step)
      where TCollection : class
      where TItem : class
    {
      if (ReferenceEquals(step, null))
        throw new ArgumentNullException("step");
      return step.WithChangesTracker(
        Component.InstanceChangesTracker.Dump<TCollection, TItem>());
    }

    public static
      CollectionRepositoryBuilder<TCollection, TItem>.WithDeletedItemsRetrieverStep
      NoChangesTracking<TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithChangesTrackerStep step)
      where TCollection : class
      where TItem : class
    {
      if (ReferenceEquals(step, null))
        throw new ArgumentNullException("step");
      // Null leaves the changes tracker unset in the built configuration.
      return step.WithChangesTracker(null);
    }

    public static CollectionRepositoryBuilder<TCollection, TItem>.EndStep
      NoDeletedItemsRetriever<TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithDeletedItemsRetrieverStep
         step)
      where TCollection : class
      where TItem : class
    {
      if (ReferenceEquals(step, null))
        throw new ArgumentNullException("step");
      // Null leaves the deleted items retriever unset, and the chain moves on to EndStep.
      return step.WithDeletedItemsRetriever(null);
    }

    public static CollectionRepositoryBuilder<TCollection, TItem>.EndStep
      CompareWithStored<TCollection, TItem>(
      this CollectionRepositoryBuilder<TCollection, TItem>.WithDeletedItemsRetrieverStep
         step)
      where TCollection : class
      where TItem : class
    {
      if (ReferenceEquals(step, null))
        throw new ArgumentNullException("step");
      // Uses the Storage deleted items retriever configuration from the Component factories.
      return step
        .WithDeletedItemsRetriever(Component.DeletedItemsRetriever.Storage
        <TCollection, TItem>());
    }
  }
}
