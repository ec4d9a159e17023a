/*
 * Extension methods for a fluent builder chain, in which each step keeps a reference to the step
 * that created it. The New and Configure methods start a reader or read variant builder and link
 * it into the configuration, while the End methods walk PreviousStep links back to an earlier
 * accumulator, so a chain can return to the level it started from.
 */
using System;
using OverStore.Configuration.ObjectReader;

namespace OverStore.Configuration.ForceBuilder
{
    /// <summary>
    /// Stateless; every method works only on the step it is called on.
    /// </summary>
    public static class ForceBuilderExtension
    {
        public static ObjectReaderBuilder<TItem, TIdentifier, CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier>>
                            ConfigureReader<TCollection, TItem, TIdentifier>
            (this CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier> previousStep)
            where TCollection : class
            where TItem : class
        {
            var builder = new ObjectReaderBuilder<TItem, TIdentifier, CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier>>(previousStep);
            // The reader is attached to the collection persister before any further configuration,
            // so later changes made through the builder land on the same object.
            previousStep.Persister.ContentReader = builder.Reader;

            return builder;
        }

        /// <summary>
        /// Completes a collection-persister reader chain that has a default read variant and
        /// returns to the repository accumulator.
        /// </summary>
        public static ObjectRepositoryAccumulator
                        End<TCollection, TItem, TIdentifier>
            (this ObjectReaderWithDefaultReadVariant<TItem, TIdentifier, CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier>> prevStep)
            where TCollection : class
            where TItem : class
        {
            if (prevStep == null)
                throw new ArgumentNullException("prevStep");

            // Walks back nine steps; the result must have type ObjectRepositoryAccumulator, so a
            // change in the number of chain steps breaks compilation here.
            return prevStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep
                            .PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep;
        }

        /// <summary>
        /// Starts a new standalone object reader from a reader accumulator.
        /// </summary>
        public static ObjectReaderBuilder<TItem, TIdentifier, NonEmptyObjectReaderAccumulator>
                    NewObjectReader<TItem, TIdentifier>
            (this ObjectReaderAccumulator readerAccumulator)
            where TItem : class
        {
            if (readerAccumulator == null)
                throw new ArgumentNullException("readerAccumulator");           
            // The builder's previous step is a new NonEmptyObjectReaderAccumulator over the same
            // repositories configuration, so ending the reader returns a non-empty accumulator.
            var builder = new ObjectReaderBuilder<TItem, TIdentifier, NonEmptyObjectReaderAccumulator>(new NonEmptyObjectReaderAccumulator(readerAccumulator.ConfigWithRepositories));
            // The reader is added to the configuration immediately, so it stays registered even if
            // its chain is never ended.
            readerAccumulator.Configuration.ObjectReaders.Add(builder.Reader);

            return builder;
        }

        /// <summary>
        /// Same nine-step walk as End, for a chain ending in a default read variant.
        /// </summary>
        public static ObjectRepositoryAccumulator
                        EndRepository<TCollection, TItem, TIdentifier>
            (this ObjectReaderWithDefaultReadVariant<TItem, TIdentifier, CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier>> lastStep)
            where TCollection : class
            where TItem : class
        {
            if (lastStep == null)
                throw new ArgumentNullException("lastStep");

            return
                lastStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep
                        .PreviousStep.PreviousStep.PreviousStep.PreviousStep;
        }

        /// <summary>
        /// Overload for a chain ending in a non-empty parameterized read variant accumulator; the
        /// walk is again nine steps.
        /// </summary>
        public static ObjectRepositoryAccumulator
                        EndRepository<TCollection, TItem, TIdentifier>
            (this NonEmptyParameterizedReadVariantAccumulator<TItem, TIdentifier, CollectionPersisterWithChangesTracker<TCollection, TItem, TIdentifier>> lastStep)
            where TCollection : class
            where TItem : class
        {
            if (lastStep == null)
                throw new ArgumentNullException("lastStep");

            return
                lastStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep
                        .PreviousStep.PreviousStep.PreviousStep.PreviousStep;
        }

        /// <summary>
        /// Starts a parameterized read variant for a standalone reader; the flag is handed to the
        /// builder unchanged.
        /// </summary>
        public static ParameterizedReadVariantBuilder<TItem, TIdentifier, TParameter, NonEmptyObjectReaderAccumulator>
                        NewParameterizedReadVariant<TItem, TIdentifier, TParameter>
            (this ParameterizedReadVariantAccumulator<TItem, TIdentifier, NonEmptyObjectReaderAccumulator> acc,
            bool useResultsetForObjectConstruction)
            where TItem : class
            where TParameter : class
        {
            return new ParameterizedReadVariantBuilder<TItem, TIdentifier, TParameter, NonEmptyObjectReaderAccumulator >(acc, useResultsetForObjectConstruction);
        }

        /// <summary>
        /// Same as the previous method, for a reader nested under a collection persister with a
        /// changes tracker.
        /// </summary>
        public static ParameterizedReadVariantBuilder<TItem, TIdentifier, TParameter, CollectionPersisterWithChangesTracker<TCollectionType, TItem, TIdentifier>>
                        NewParameterizedReadVariant<TItem, TIdentifier, TParameter, TCollectionType>(this 
            ParameterizedReadVariantAccumulator<TItem, TIdentifier, CollectionPersisterWithChangesTracker<TCollectionType, TItem, TIdentifier>> 
            accumulator, bool useResultsetForObjectConstruction)
            where TParameter: class
            where TCollectionType: class
            where TItem: class
        {
            return new ParameterizedReadVariantBuilder<TItem, TIdentifier, TParameter, CollectionPersisterWithChangesTracker<TCollectionType, TItem, TIdentifier>>(accumulator, useResultsetForObjectConstruction);
        }

        /// <summary>
        /// One step back is enough here, because a standalone reader's variants sit directly under
        /// its NonEmptyObjectReaderAccumulator.
        /// </summary>
        public static NonEmptyObjectReaderAccumulator
                    EndReader<TItem, TIdentifier>
            (this NonEmptyParameterizedReadVariantAccumulator<TItem, TIdentifier, NonEmptyObjectReaderAccumulator> readerAcc)
            where TItem : class
        {
            if (readerAcc == null)
                throw new ArgumentNullException("readerAcc");

            return readerAcc.PreviousStep;
        }
    }
}
