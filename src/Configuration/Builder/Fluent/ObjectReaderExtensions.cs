using System;
using OverStore.Configuration.ObjectRepository.CallbackManager;
using OverStore.Configuration.ObjectRepository.Mapping;
using OverStore.Configuration.Components;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Builder.Fluent
{
    /// <summary>
    /// Extensions of the object reader builders and their inner classes
    /// that are involved in the fluent configuration.
    /// </summary>
    public static class ObjectReaderExtensions
    {
        /// <summary>
        /// Configures the component to use a delegate that extracts an identifier from a typed record.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="getIdentifier">The delegate that extracts an identifier from a typed record.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ParameterlessReaderBuilder<TInstance, TIdentifier, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.EndStep
            DelegateIdentifierProvider
                <TInstance, TIdentifier>(
                this ParameterlessReaderBuilder<TInstance, TIdentifier, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.SetIdentifierProviderStep step,
                Func<TypedRecord, TIdentifier> getIdentifier)
            where TInstance : class
        {
            // This overload is used when the reader builder returns to the repository end step.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // The delegate maps each TypedRecord to an identifier. A null delegate is rejected
            // here.
            if (ReferenceEquals(getIdentifier, null))
                throw new ArgumentNullException("getIdentifier");

            // Component.IdentifierProvider.Delegate infers its type arguments from getIdentifier.
            return step.WithIdentifierProvider(Component.IdentifierProvider.Delegate(getIdentifier));
        }

        /// <summary>
        /// Configures the component to use a delegate that extracts an identifier from a typed record.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="getIdentifier">The delegate that extracts an identifier from a typed record.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ParameterlessReaderBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, OverStoreConfigurationBuilder.RepositoryStep>>.EndStep
            DelegateIdentifierProvider
                <TInstance, TIdentifier>(
                this ParameterlessReaderBuilder<TInstance, TIdentifier, TableMappingRepositoryStep<TInstance, TIdentifier, OverStoreConfigurationBuilder.RepositoryStep>>.SetIdentifierProviderStep step,
                Func<TypedRecord, TIdentifier> getIdentifier)
            where TInstance : class
        {
            // This overload is used when the reader builder returns to a table mapping step
            // instead of a repository end step.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // The delegate maps each TypedRecord to an identifier. A null delegate is rejected
            // here.
            if (ReferenceEquals(getIdentifier, null))
                throw new ArgumentNullException("getIdentifier");

            // The body matches the other overloads. Only the return step type is different.
            return step.WithIdentifierProvider(Component.IdentifierProvider.Delegate(getIdentifier));
        }

        /// <summary>
        /// Configures the component to use a delegate that extracts an identifier from a typed record.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <typeparam name="TParameter">The type of the parameter.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="getIdentifier">The delegate that extracts an identifier from a typed record.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.EndStep
            DelegateIdentifierProvider
                <TInstance, TIdentifier, TParameter>(
                this ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.SetIdentifierProviderStep step,
                Func<TypedRecord, TIdentifier> getIdentifier)
            where TInstance : class
            where TParameter : class
        {
            // In the parameterized reader variant, TParameter must be a reference type.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // The delegate maps each TypedRecord to an identifier. A null delegate is rejected
            // here.
            if (ReferenceEquals(getIdentifier, null))
                throw new ArgumentNullException("getIdentifier");

            // The identifier provider does not depend on TParameter. Only the builder type carries
            // it.
            return step.WithIdentifierProvider(Component.IdentifierProvider.Delegate(getIdentifier));
        }

        /// <summary>
        /// Configures the component to use a delegate that extracts an identifier from a typed record.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <typeparam name="TParameter">The type of the parameter.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <param name="getIdentifier">The delegate that extracts an identifier from a typed record.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, TableMappingRepositoryStep<TInstance, TIdentifier, OverStoreConfigurationBuilder.RepositoryStep>>.EndStep
            DelegateIdentifierProvider
                <TInstance, TIdentifier, TParameter>(
                this ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, TableMappingRepositoryStep<TInstance, TIdentifier, OverStoreConfigurationBuilder.RepositoryStep>>.SetIdentifierProviderStep step,
                Func<TypedRecord, TIdentifier> getIdentifier)
            where TInstance : class
            where TParameter : class
        {
            // This is the parameterized reader that returns to a table mapping step.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");
            // The delegate maps each TypedRecord to an identifier. A null delegate is rejected
            // here.
            if (ReferenceEquals(getIdentifier, null))
                throw new ArgumentNullException("getIdentifier");

            // This finishes the reader builder with the identifier provider.
            return step.WithIdentifierProvider(Component.IdentifierProvider.Delegate(getIdentifier));
        }

        /// <summary>
        /// Maps the reader's parameters using reflection -
        /// the component is using reflection to extract and set properties.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier struct.</typeparam>
        /// <typeparam name="TParameter">The type of the parameter.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.
            SetIdentifierProviderStep MapParametersUsingReflection
                <TInstance,
                    TIdentifier,
                    TParameter>(
                this
                    ParameterizedReaderBuilder<TInstance, TIdentifier, TParameter, ObjectRepositoryBuilder<TInstance, TIdentifier>.EndRepositoryStep>.
                    SetMapperStep step)
            where TInstance : class
            where TParameter : class {
            // The step is validated before the reflection mapper is created.
            if (ReferenceEquals(step, null))
                throw new ArgumentNullException("step");

            // The parameters are mapped by reflection over the properties of TParameter, so no
            // mapping delegates are needed.
            return step.WithParametersMapper(Component.Mapper.Reflection<TParameter>());
        }
    }
}
