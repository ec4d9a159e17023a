/*
 * Builds an object persister configuration and a collection persister configuration through a
 * chain of fluent step objects. Each step is created only by the step before it, so the compiler
 * enforces the order: mapper, changes tracker, command set for objects, and content manager,
 * changes tracker for collections. Every step takes the configuration object from its predecessor
 * and sets one property on it, so all steps of one chain share and mutate a single
 * RdbmsObjectPersisterConfiguration or RdbmsCollectionPersisterConfiguration. Each step also keeps
 * a link to its predecessor, which EndRepository follows back to the accumulator that started the
 * chain.
 */
using System;

using OverStore.Configuration.Mapping;
using OverStore.Configuration.ObjectReader;
using OverStore.Configuration.Repository;
using OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet;
using OverStore.Configuration.Repository.Persister.ObjectPersister.ChangesTracker;
using OverStore.Configuration.Repository.Persister.ObjectPersister.IdentifierStrategy;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.PersistenceServiceProvider;
using OverStore.Runtime.Repository;
using OverStore.Runtime.Repository.Persister.ObjectPersister;
using OverStore.Runtime.Repository.Persister.CollectionPersister.IdentifierStrategy;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ContentManager;
using OverStore.Configuration.Repository.Persister.CollectionPersister.ContentManager;
using OverStore.Configuration.Repository.Persister.CollectionPersister.ChangesTracker;
using OverStore.Runtime.Repository.Persister.CollectionPersister.ChangesTracker;
using OverStore.Configuration.Repository.Persister.ObjectPersister.PersistenceScenario;
using OverStore.Runtime.Repository.Persister.ObjectPersister.PersistenceScenario;

namespace OverStore.Configuration.ForceBuilder
{
	#region Object persister

	/// <summary>
	/// First object-persister step; stores the mapper on the persister configuration taken from the
	/// builder step. Its constructor is internal, so outside this assembly it can only be obtained
	/// from another step.
	/// </summary>
	public class InstancePersisterWithMapper<TInstance, TIdentifier>
		where TInstance : class
	{
		/// <summary>
		/// Link back to the builder step, followed by EndRepository to leave the chain.
		/// </summary>
		internal InstancePersisterBuilder<TInstance, TIdentifier> PreviousStep { get; private set; }
		internal RdbmsObjectPersisterConfiguration<TInstance> Persister { get; private set; }

		internal InstancePersisterWithMapper(InstancePersisterBuilder<TInstance, TIdentifier> previousStep, IMapperConfiguration<TInstance> mapper)
		{
			// These null checks repeat those of the public step methods, so an internal caller
			// also gets an ArgumentNullException before the shared configuration is touched.
			if (previousStep == null) throw new ArgumentNullException("previousStep");
			if (mapper == null) throw new ArgumentNullException("mapper");

			PreviousStep = previousStep;
			// Reuses the same configuration instance rather than making a new one, so the mapper
			// set below is visible to the builder step and to every later step.
			Persister = PreviousStep.Persister;
			Persister.Mapper = mapper;
		}


		public InstancePersisterWithChangesTracker<TInstance, TIdentifier> WithChangesTracker(IChangesTrackerConfiguration<TInstance> changesTracker)
		{
			if (changesTracker == null) throw new ArgumentNullException("changesTracker");

			return new InstancePersisterWithChangesTracker<TInstance, TIdentifier>(this, changesTracker);
		}


		/// <summary>
		/// Finishes the changes-tracker step by passing the shared Value of
		/// DummyChangesTrackerConfiguration through WithChangesTracker, so the same null check and
		/// the same next step apply.
		/// </summary>
		public InstancePersisterWithChangesTracker<TInstance, TIdentifier> NoChangesTracking()
		{
			return WithChangesTracker(DummyChangesTrackerConfiguration<TInstance>.Value);
		}
	}



	/// <summary>
	/// Second object-persister step: stores the changes tracker on the shared persister
	/// configuration and exposes only WithCommandSet, so a command set can't be chosen before a
	/// tracker.
	/// </summary>
	public class InstancePersisterWithChangesTracker<TInstance, TIdentifier>
		where TInstance : class
	{
		internal InstancePersisterWithMapper<TInstance, TIdentifier> PreviousStep { get; private set; }
		internal RdbmsObjectPersisterConfiguration<TInstance> Persister { get; private set; }

		internal InstancePersisterWithChangesTracker(InstancePersisterWithMapper<TInstance, TIdentifier> previousStep, IChangesTrackerConfiguration<TInstance> changesTracker)
		{
			if (previousStep == null) throw new ArgumentNullException("previousStep");
			if (changesTracker == null) throw new ArgumentNullException("changesTracker");

			PreviousStep = previousStep;
			Persister = PreviousStep.Persister;
			Persister.ChangesTracker = changesTracker;
		}


		public InstancePersisterWithCommandSet<TInstance, TIdentifier> WithCommandSet(ICommandSetConfiguration commandSet)
		{
			if (commandSet == null) throw new ArgumentNullException("commandSet");

			return new InstancePersisterWithCommandSet<TInstance, TIdentifier>(this, commandSet);
		}
	}



	/// <summary>
	/// Last object-persister step: stores the command set and offers EndRepository to return from
	/// the persister chain.
	/// </summary>
	public class InstancePersisterWithCommandSet<TInstance, TIdentifier>
		where TInstance : class
	{
		internal InstancePersisterWithChangesTracker<TInstance, TIdentifier> PreviousStep { get; private set; }
		internal RdbmsObjectPersisterConfiguration<TInstance> Persister { get; private set; }

		internal InstancePersisterWithCommandSet(InstancePersisterWithChangesTracker<TInstance, TIdentifier> previousStep, ICommandSetConfiguration commandSet)
		{
			if (previousStep == null) throw new ArgumentNullException("previousStep");
			if (commandSet == null) throw new ArgumentNullException("commandSet");

			PreviousStep = previousStep;
			Persister = PreviousStep.Persister;
			Persister.CommandSet = commandSet;
		}


		public ObjectRepositoryAccumulator EndRepository()
		{
			// Walks nine PreviousStep links back to the ObjectRepositoryAccumulator. Three of them
			// pass through the persister steps here (changes tracker, mapper, builder) and six
			// more through earlier steps. Adding or removing a step anywhere in that chain changes
			// the number of hops needed.
			return PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep;
		}
	}

	#endregion



	#region Collection persister

	/// <summary>
	/// First collection-persister step: creates the collection persister configuration and attaches
	/// it to the repository right away, before any content manager or tracker is set.
	/// </summary>
	public class CollectionPersisterBuilder<TCollection, TItem, TIdentifier>
		where TCollection : class
		where TItem : class
	{
		/// <summary>
		/// The repository configuration is carried unchanged through every collection step, so each
		/// one can reach it.
		/// </summary>
		internal PersistentRepositoryWithDefferedLoader<TCollection, TIdentifier> PreviousStep { get; private set; }
		internal PersistentRepositoryConfiguration<TCollection, TIdentifier> Repository { get; private set; }
		internal RdbmsCollectionPersisterConfiguration<TCollection, TItem> Persister { get; private set; }

		internal CollectionPersisterBuilder(PersistentRepositoryWithDefferedLoader<TCollection, TIdentifier> previousStep)
		{
			if (previousStep == null) throw new ArgumentNullException("previousStep");

			PreviousStep = previousStep;
			Repository = PreviousStep.Repository;
			Persister = new RdbmsCollectionPersisterConfiguration<TCollection, TItem>();
			// Attached before it is filled, so later steps complete it in place through the shared
			// reference. If the chain stops here, the repository keeps a persister holding only
			// what its constructor sets.
			Repository.Persister = Persister;
		}


		public CollectionPersisterWithContentManager<TCollection, TItem, TIdentifier> WithContentManager(IContentManagerConfiguration<TCollection, TItem> contentManager)
		{
			if (contentManager == null) throw new ArgumentNullException("contentManager");

			return new CollectionPersisterWithContentManager<TCollection, TItem, TIdentifier>(this, contentManager);
		}
	}



	/// <summary>
	/// Stores the content manager on the shared collection persister configuration; only
	/// WithChangesTracker follows.
	/// </summary>
	public class CollectionPersisterWithContentManager<TCollection, TItem, TIdentifier>
		where TCollection : class
		where TItem : class
	{
		internal CollectionPersisterBuilder<TCollection, TItem, TIdentifier> PreviousStep { get; private set; }
		internal PersistentRepositoryConfiguration<TCollection, TIdentifier> Repository { get; private set; }
		internal RdbmsCollectionPersisterConfiguration<TCollection, TItem> Persister { get; private set; }

		internal CollectionPersisterWithContentManager(CollectionPersisterBuilder<TCollection, TItem, TIdentifier> previousStep, IContentManagerConfiguration<TCollection, TItem> contentManager)
		{
			if (previousStep == null) throw new ArgumentNullException("previousStep");
			if (contentManager == null) throw new ArgumentNullException("contentManager");

			PreviousStep = previousStep;
			Repository = PreviousStep.Repository;
			Persister = PreviousStep.Persister;
			Persister.ContentManager = contentManager;
		}


		public CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier> WithChangesTracker(IChangesTrackerConfiguration<TCollection, TItem> changesTracker)
		{
			if (changesTracker == null) throw new ArgumentNullException("changesTracker");

			return new CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier>(this, changesTracker);
		}
	}



	/// <summary>
	/// Final collection step: stores the changes tracker and exposes no further methods.
	/// </summary>
	public class CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier>
		where TCollection : class
		where TItem : class
	{
		internal CollectionPersisterWithContentManager<TCollection, TItem, TIdentifier> PreviousStep { get; private set; }
		internal PersistentRepositoryConfiguration<TCollection, TIdentifier> Repository { get; private set; }
		internal RdbmsCollectionPersisterConfiguration<TCollection, TItem> Persister { get; private set; }

		internal CollectionPersisterWithChangesTracker(CollectionPersisterWithContentManager<TCollection, TItem, TIdentifier> previousStep, IChangesTrackerConfiguration<TCollection, TItem> changesTracker)
		{
			if (previousStep == null) throw new ArgumentNullException("previousStep");
			if (changesTracker == null) throw new ArgumentNullException("changesTracker");

			PreviousStep = previousStep;
			// Reads Repository from the parameter rather than PreviousStep, but both refer to the
			// same object after the assignment above, so the result is the same.
			Repository = previousStep.Repository;
			Persister = PreviousStep.Persister;
			Persister.ChangesTracker = changesTracker;
		}
	}

	#endregion
}
