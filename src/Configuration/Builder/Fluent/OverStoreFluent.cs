/*
 * Entry point of the fluent chain: creates fresh builder parameters and returns the first (logger)
 * step over them.
 */
namespace OverStore.Configuration.Builder.Fluent
{
    public static class OverStoreFluent
    {
        public static OverStoreConfigurationBuilder.LoggerStep Configure()
        {
            var parameters = new OverStoreConfigurationBuilder.BuilderParameters();
            return new OverStoreConfigurationBuilder.LoggerStep(parameters);
        }
    }
}
