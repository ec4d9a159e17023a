using OverStore.Configuration.Components;
using OverStore.Configuration.ObjectRepository.Depot;
using OverStore.Runtime.ObjectRepository.Depot;

namespace OverStore.Configuration.Builder.Fluent {
    /// <summary>
    /// Extensions of the <see cref="DepotBuilder{TInstance,TIdentifier}"/> class
    /// and it's inner classes involved in the fluent configuration.
    /// </summary>
    public static class DepotExtensions {
        /// <summary>
        /// Configures a depot that is a Delegate - the delegate does not have to be provided.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static DepotBuilder<TInstance, TIdentifier>.DepotCreateInstanceStep DelegateDepot
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.DepotStep step)
            where TInstance : class {
            // The fully qualified System.ArgumentNullException is used because this file does not
            // import System, and a method named Guid is declared in this class.
            if (ReferenceEquals(step, null))
                throw new System.ArgumentNullException("step");

            // The depot configuration starts out empty, and the returned step receives the
            // delegates that fill it. The repository step is kept so that the chain can return to
            // it.
            return
                new DepotBuilder<TInstance, TIdentifier>.DepotCreateInstanceStep
                    (new DelegateDepotConfiguration<TInstance, TIdentifier>(), step);
        }

        /// <summary>
        /// Sets no callback manager and no deferred loader object that is responsible for
        /// eager loading and configures a deleage depot.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static DepotBuilder<TInstance, TIdentifier>.DepotCreateInstanceStep DelegateDepot
            <TInstance,
                TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.CallbackManagerStep step)
            where TInstance : class {
            // This is a shortcut from the callback stage: no callback manager and eager loading,
            // then the delegate depot.
            if (ReferenceEquals(step, null))
                throw new System.ArgumentNullException("step");

            // The explicit type arguments make the call bind to the DepotStep overload, so it
            // cannot recurse into this one.
            return
                DelegateDepot<TInstance, TIdentifier>(
                    step.NoCallback().EagerLoading());
        }

        /// <summary>
        /// Configures the depot to use a Guid identifier generator.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static DepotBuilder<TInstance, System.Guid>.
            EndStep Guid<TInstance>(
            this
                DepotBuilder<TInstance, System.Guid>.DepotIdentifierGeneratorStep step)
            where TInstance : class {
            // This is only usable when the identifier type is System.Guid, as the receiver type
            // requires.
            if (ReferenceEquals(step, null))
                throw new System.ArgumentNullException("step");

            // The Guid generator component is created for TInstance. No seed or increment is
            // needed.
            return step.WithIdentifierGenerator(Component.IdentifierGenerator.Guid<TInstance>());
        }

        /// <summary>
        /// Configures the depot to use an incremental identifier generator.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="initialValue">
        /// A value that will be passed as the last identifier when the generator is called for the first time.
        /// </param>
        /// <param name="increment">The value used to increment identifiers.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static DepotBuilder<TInstance, TIdentifier>.
            EndStep Incremental<TInstance, TIdentifier>(
            this
                DepotBuilder<TInstance, TIdentifier>.DepotIdentifierGeneratorStep step,
            TIdentifier initialValue, TIdentifier increment)
            where TInstance : class
            where TIdentifier : struct {
            // Only the step is validated. initialValue and increment are value types and cannot be
            // null.
            if (ReferenceEquals(step, null))
                throw new System.ArgumentNullException("step");

            // initialValue is given to the generator as the last identifier for its first call.
            // With initialValue 0 and increment 1, the first identifier generated is 1.
            return
                step
                    .WithIdentifierGenerator
                    (Component.IdentifierGenerator.Delegate
                        <TInstance, TIdentifier>((entity, lastIdentifier) =>
                                                {
                                                    // The arithmetic is done in Decimal whatever
                                                    // TIdentifier is, so wide integer and fractional
                                                    // identifiers and increments keep their values.
                                                    var l = System.Convert.ToDecimal(lastIdentifier);
                                                    var i = System.Convert.ToDecimal(increment);
                                                    var newValue = l + i;

                                                    // The sum is converted back to TIdentifier. The type
                                                    // must support IConvertible, and the conversion
                                                    // throws if the sum does not fit, for example 300
                                                    // into a byte.
                                                    return (TIdentifier)System.Convert.ChangeType(newValue, typeof(TIdentifier), System.Globalization.CultureInfo.CurrentCulture);
                                                },
                                                initialValue));
        }
    }
}
