namespace OverStore.Configuration.Storage
{
    using Runtime.OverStoreContext;
    using Runtime.Storage;

    /// <summary>
    /// Base configuration for ADO.NET commands.
    /// </summary>
    public abstract class AdoNetCommandBaseConfiguration : IComponentConfiguration<AdoNetCommandBase>
    {
        /// <summary>
        /// Explicit implementation sends the generic factory call to CreateCommand.
        /// </summary>
        AdoNetCommandBase IComponentConfiguration<AdoNetCommandBase>.CreateComponent(IOverStoreContext context)
        {
            return this.CreateCommand(context);
        }

        public abstract AdoNetCommandBase CreateCommand(IOverStoreContext context);
    }
}
