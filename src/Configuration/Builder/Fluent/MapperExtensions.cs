using OverStore.Configuration.ObjectRepository.Mapping;

namespace OverStore.Configuration.Builder.Fluent {
    /// <summary>
    /// Extensions of the <see cref="ObjectRepositoryBuilder{TInstance,TIdentifier}.MapperStep"/> step
    /// that is involved in the fluent configuration.
    /// </summary>
    public static class MapperExtensions {
        /// <summary>
        /// Configures a delegate mapper.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance class.</typeparam>
        /// <typeparam name="TIdentifier">The type of the identifier.</typeparam>
        /// <param name="step">A step in the fluent configuration, identifies an object repository.</param>
        /// <returns>A step in the fluent configuration.</returns>
        public static DelegateMapperGetObjectDataStep
            <TInstance,
                TIdentifier,
                ObjectRepositoryBuilder<TInstance, TIdentifier>.CommandsStep>
            MapUsingDelegate
                <TInstance,
                    TIdentifier>(this ObjectRepositoryBuilder<TInstance, TIdentifier>.MapperStep step)
            where TInstance : class {
            // This method does not check step for null. A null step shows up only when the mapper
            // callback runs and calls step.WithMapper.
            return
                new DelegateMapperGetObjectDataStep
                    <TInstance,
                        TIdentifier,
                        ObjectRepositoryBuilder<TInstance, TIdentifier>.CommandsStep>
                    (new DelegateMapperConfiguration<TInstance>(), m => step.WithMapper(m));
        }
    }
}
