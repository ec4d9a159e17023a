/*
 * Builds a delegate attacher in two steps that share one Parameters object. The first step stores
 * how to extract an instance's identifier, and the second decides when an instance is new. NewWhen
 * then wraps both in a DelegateAttacherConfiguration and passes it to OnCompleted, whose result
 * becomes the next step of the outer chain.
 */
using System;
using OverStore.Configuration.ObjectRepository.Attacher;
using OverStore.Runtime.ObjectRepository.Attacher;
using OverStore.Runtime.PersistenceServiceProvider;

namespace OverStore.Configuration.Builder.Fluent
{
    /// <summary>
    /// Fluent chain for a delegate attacher: how the identifier of an instance is found, then when
    /// the instance is new; the attacher is handed to OnCompleted.
    /// </summary>
    public static class AttacherBuilder<TInstance, TIdentifier, TNextStep>
        where TInstance : class
    {
        /// <summary>
        /// State shared by both steps; the caller sets OnCompleted before starting the chain.
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// Receives the finished attacher configuration and returns the next step. NewWhen
            /// throws InvalidOperationException if this is still null.
            /// </summary>
            public Func<IComponentConfiguration<IAttacher<TInstance, TIdentifier>>, TNextStep> OnCompleted { get; set; }

            /// <summary>
            /// Written by ExtractIdentifier and read when NewWhen builds the attacher.
            /// </summary>
            internal Func<TInstance, IPersistenceServiceProvider, TIdentifier> ExtractIdentifier { get; set; }
        }

        public class IdentifierProvider
        {
            private readonly Parameters _Parameters;

            public IdentifierProvider(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// Stores the extractor and moves on to the new-instance step, which reuses the same
            /// Parameters.
            /// </summary>
            public NewInstanceStep ExtractIdentifier(Func<TInstance, IPersistenceServiceProvider, TIdentifier> extractIdentifier)
            {
                if (ReferenceEquals(extractIdentifier, null))
                    throw new ArgumentNullException("extractIdentifier");

                _Parameters.ExtractIdentifier = extractIdentifier;
                return new NewInstanceStep(_Parameters);
            }
        }

        public class NewInstanceStep
        {
            private readonly Parameters _Parameters;

            public NewInstanceStep(Parameters parameters)
            {
                if (ReferenceEquals(parameters, null))
                    throw new ArgumentNullException("parameters");

                _Parameters = parameters;
            }

            /// <summary>
            /// An instance for which isInstanceNew is true is attached as new, with a generated
            /// identifier when generateNewIdentifier is true; the data of every attached instance
            /// count as changed.
            /// </summary>
            public TNextStep NewWhen(Func<TInstance, TIdentifier, bool> isInstanceNew, bool generateNewIdentifier)
            {
                if (ReferenceEquals(isInstanceNew, null))
                    throw new ArgumentNullException("isInstanceNew");
                // The check happens only here, at the end of the chain, so a missing continuation
                // surfaces on the last call.
                if (ReferenceEquals(_Parameters.OnCompleted, null))
                    throw new InvalidOperationException("OnCompleted is not set.");

                // The extractor is copied into a local now, so the built attacher keeps the
                // delegate set at this point even if Parameters changes later.
                var extractIdentifier = _Parameters.ExtractIdentifier;
                return _Parameters.OnCompleted(new DelegateAttacherConfiguration<TInstance, TIdentifier>
                {
                    ProvideAttachInfo = (instance, provider, attachInfo) =>
                    {
                        // The identifier is computed first because isInstanceNew receives it. For
                        // example, a rule of id == 0 marks an instance with id 0 as new and one
                        // with id 5 as existing.
                        attachInfo.Identifier = extractIdentifier(instance, provider);
                        attachInfo.IsInstanceNew = isInstanceNew(instance, attachInfo.Identifier);
                        // A new identifier is requested only for new instances, so passing true
                        // never regenerates the identifier of an existing one.
                        attachInfo.GenerateNewIdentifier = attachInfo.IsInstanceNew && generateNewIdentifier;
                        attachInfo.AreInstanceDataChanged = true;
                    }
                });
            }
        }
    }
}
