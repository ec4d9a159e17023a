/*
 * Builds a storage object reader configuration through a fixed chain of step objects, so the
 * default read variant gets its result-set flag, then its command, then its identifier provider
 * before the reader can be finished. ObjectReaderBuilder creates the
 * StorageObjectReaderConfiguration. Each later step keeps a reference to the step before it,
 * passes along the same Reader and DefaultReadVariant instances, and writes its own setting into
 * them. EndDefaultReadVariant leads to ObjectReaderWithDefaultReadVariant, whose EndReader hands
 * back the caller's TPrevStep so configuration can carry on where the reader was begun.
 */
using System;
using OverStore.Configuration.IdentifierProvider;
using OverStore.Configuration.Storage;

namespace OverStore.Configuration.ForceBuilder {
    /// <summary>
    /// Entry step: holds the caller's step to return to later and the reader configuration that
    /// every following step fills in.
    /// </summary>
    public class ObjectReaderBuilder<TItem, TItemIdentifier, TPrevStep> where TItem : class {
        internal StorageObjectReaderConfiguration<TItem, TItemIdentifier> Reader { get; private set; }
        internal TPrevStep PreviousStep { get; private set; }

        /// <summary>
        /// A null previous step is refused here, since EndReader later hands this same value back
        /// to the caller.
        /// </summary>
        internal ObjectReaderBuilder(TPrevStep prevStep) {
            if (prevStep == null)
                throw new ArgumentNullException("prevStep");
            PreviousStep = prevStep;
            Reader = new StorageObjectReaderConfiguration<TItem, TItemIdentifier>();
        }

        /// <summary>
        /// Creates the default read variant step; each call makes a new variant and assigns it to
        /// the same Reader, so a second call replaces the first.
        /// </summary>
        public DefaultReadVariantBuilder<TItem, TItemIdentifier, TPrevStep> DefaultReadVariant(bool useResultsetForObjectConstruction) {
            return new DefaultReadVariantBuilder<TItem, TItemIdentifier, TPrevStep>(this, useResultsetForObjectConstruction);
        }
    }

    public class ObjectReaderWithDefaultReadVariant<TItem, TItemIdentifier, TPrevStep> where TItem : class {
        internal StorageObjectReaderConfiguration<TItem, TItemIdentifier> Reader { get; private set; }
        internal TPrevStep PreviousStep { get; private set; }
        internal ObjectReaderWithDefaultReadVariant(DefaltReadVariantWithIdentifierProvider<TItem, TItemIdentifier, TPrevStep> prevStep) {
            if (prevStep == null)
                throw new ArgumentNullException("prevStep");
            Reader = prevStep.Reader;
            // Walks four steps back: from the identifier-provider step to the command step, to
            // DefaultReadVariantBuilder, to ObjectReaderBuilder, and then to the TPrevStep it was
            // given, which EndReader returns.
            PreviousStep = prevStep.PreviousStep.PreviousStep.PreviousStep.PreviousStep;
        }

        public TPrevStep EndReader() {
            return this.PreviousStep;
        }

        /// <summary>
        /// Starts the parameterized read variant stage, passing this step so the accumulator can
        /// reach both the reader and the caller's step.
        /// </summary>
        public ParameterizedReadVariantAccumulator<TItem, TItemIdentifier, TPrevStep> BeginParameterizedReadVariants() {
            return new ParameterizedReadVariantAccumulator<TItem, TItemIdentifier, TPrevStep>(this);
        }
    }

    public class DefaultReadVariantBuilder<TItem, TItemIdentifier, TPrevStep> where TItem : class {
        internal ObjectReaderBuilder<TItem, TItemIdentifier, TPrevStep> PreviousStep { get; private set; }
        internal StorageObjectReaderConfiguration<TItem, TItemIdentifier> Reader { get; private set; }
        internal DefaultReadVariantConfiguration<TItem, TItemIdentifier> DefaultReadVariant { get; private set; }

        internal DefaultReadVariantBuilder(ObjectReaderBuilder<TItem, TItemIdentifier, TPrevStep> prevStep, bool useResultsetForObjectConstruction) {
            if (prevStep == null)
                throw new ArgumentNullException("prevStep");
            PreviousStep = prevStep;
            Reader = PreviousStep.Reader;
            // The variant is created here with the result-set flag and attached to the reader at
            // once, so later steps only fill in its command and identifier provider.
            DefaultReadVariant = new DefaultReadVariantConfiguration<TItem, TItemIdentifier> {
                UseResultSetForObjectConstruction = useResultsetForObjectConstruction
            };
            Reader.DefaultReadVariant = DefaultReadVariant;
        }

        public DefaultReadVariantWithCommand<TItem, TItemIdentifier, TPrevStep> WithCommand(ICommandConfiguration command) {
            if (command == null)
                throw new ArgumentNullException("command");
            return new DefaultReadVariantWithCommand<TItem, TItemIdentifier, TPrevStep>(this, command);
        }
    }

    public class DefaultReadVariantWithCommand<TItem, TItemIdentifier, TPrevStep> where TItem : class {
        internal DefaultReadVariantBuilder<TItem, TItemIdentifier, TPrevStep> PreviousStep { get; private set; }
        internal StorageObjectReaderConfiguration<TItem, TItemIdentifier> Reader { get; private set; }
        internal DefaultReadVariantConfiguration<TItem, TItemIdentifier> DefaultReadVariant { get; private set; }

        internal DefaultReadVariantWithCommand(DefaultReadVariantBuilder<TItem, TItemIdentifier, TPrevStep> previousStep, ICommandConfiguration command) {
            if (previousStep == null)
                throw new ArgumentNullException("previousStep");
            if (command == null)
                throw new ArgumentNullException("command");
            PreviousStep = previousStep;
            Reader = PreviousStep.Reader;
            DefaultReadVariant = previousStep.DefaultReadVariant;
            // Writes the command into the shared variant object, which is already attached to
            // Reader, so the reader sees it without another assignment.
            DefaultReadVariant.ReadCommand = command;
        }

        public DefaltReadVariantWithIdentifierProvider<TItem, TItemIdentifier, TPrevStep> WithIdentifierProvider(IIdentifierProviderConfiguration<TItemIdentifier> identifierProvider) {
            if (identifierProvider == null)
                throw new ArgumentNullException("identifierProvider");
            return new DefaltReadVariantWithIdentifierProvider<TItem, TItemIdentifier, TPrevStep>(this, identifierProvider);
        }
    }

    public class DefaltReadVariantWithIdentifierProvider<TItem, TItemIdentifier, TPrevStep> where TItem : class {
        internal DefaultReadVariantWithCommand<TItem, TItemIdentifier, TPrevStep> PreviousStep {
            get; private set;
        }
        internal StorageObjectReaderConfiguration<TItem, TItemIdentifier> Reader { get; private set; }
        internal DefaultReadVariantConfiguration<TItem, TItemIdentifier> DefaultReadVariant { get; private set; }

        internal DefaltReadVariantWithIdentifierProvider(DefaultReadVariantWithCommand<TItem, TItemIdentifier, TPrevStep> previousStep, IIdentifierProviderConfiguration<TItemIdentifier> identifierProvider) {
            if (previousStep == null)
                throw new ArgumentNullException("previousStep");
            if (identifierProvider == null)
                throw new ArgumentNullException("identifierProvider");
            PreviousStep = previousStep;
            Reader = PreviousStep.Reader;
            DefaultReadVariant = previousStep.DefaultReadVariant;
            // Last setting of the default variant; the only public move from here is
            // EndDefaultReadVariant.
            DefaultReadVariant.IdentifierProvider = identifierProvider;
        }

        /// <summary>
        /// Moves on to a step that offers either ending the reader or beginning parameterized read
        /// variants.
        /// </summary>
        public ObjectReaderWithDefaultReadVariant<TItem, TItemIdentifier, TPrevStep> EndDefaultReadVariant() {
            return new ObjectReaderWithDefaultReadVariant<TItem, TItemIdentifier, TPrevStep>(this);
        }
    }

    /// <summary>
    /// Holds the ObjectReaderWithDefaultReadVariant it was started from, which carries both the
    /// reader configuration and the caller's step.
    /// </summary>
    public class ParameterizedReadVariantAccumulator<TItem, TItemIdentifier, TPrevStep> where TItem : class {
        internal ObjectReaderWithDefaultReadVariant<TItem, TItemIdentifier, TPrevStep> Reader { get; private set; }

        internal ParameterizedReadVariantAccumulator(ObjectReaderWithDefaultReadVariant<TItem, TItemIdentifier, TPrevStep> reader) {
            if (reader == null)
                throw new ArgumentNullException("reader");
            Reader = reader;
        }
    }

    public class NonEmptyParameterizedReadVariantAccumulator<TItem, TItemIdentifier, TPrevStep> : ParameterizedReadVariantAccumulator<TItem, TItemIdentifier, TPrevStep> where TItem : class {
        internal TPrevStep PreviousStep { get; private set; }

        internal NonEmptyParameterizedReadVariantAccumulator(ObjectReaderWithDefaultReadVariant<TItem, TItemIdentifier, TPrevStep> reader) : base(reader) {
            // Copies the caller's step from the reader step, which is the same value EndReader
            // would return.
            PreviousStep = reader.PreviousStep;
        }
    }
}
