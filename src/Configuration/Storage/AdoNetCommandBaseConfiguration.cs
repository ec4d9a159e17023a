using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Storage;

namespace OverStore.Configuration.Storage
{
    /// <summary>
    /// Base configuration for ADO.NET commands.
    /// Provides the configuration needed to create a <see cref="AdoNetCommandBase"/>.
    /// </summary>
    public abstract class AdoNetCommandBaseConfiguration : IComponentConfiguration<ICommand>, IComponentConfiguration<AdoNetCommandBase>
    {
        /// <summary>
        /// Creates a new instance of <see cref="AdoNetCommandBase"/>.
        /// </summary>
        /// <param name="context">The <see cref="IOverStoreContext"/> of the component to be created.</param>
        /// <returns>A new <see cref="AdoNetCommandBase"/> instance.</returns>
        public abstract AdoNetCommandBase CreateCommand(IOverStoreContext context);

        /// <summary>
        /// Explicit implementation, so the generic factory interface forwards to the strongly typed
        /// CreateCommand, and callers holding the concrete configuration receive an
        /// AdoNetCommandBase rather than a plain ICommand.
        /// </summary>
        ICommand IComponentConfiguration<ICommand>.CreateComponent(IOverStoreContext context)
        {
            return CreateCommand(context);
        }

        /// <summary>
        /// Explicit implementation sends the generic factory call to CreateCommand.
        /// </summary>
        AdoNetCommandBase IComponentConfiguration<AdoNetCommandBase>.CreateComponent(IOverStoreContext context)
        {
            return this.CreateCommand(context);
        }
    }
}
