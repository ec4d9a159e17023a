using OverStore.Configuration.Repository.Persister.ObjectPersister.CommandSet;
using OverStore.Configuration.Storage;
using OverStore.Runtime.OverStoreContext;
using OverStore.Runtime.Repository.Persister.ObjectPersister.CommandSet;

namespace OverStore.Configuration
{
    /// <summary>
    /// Represents a default implementation of the <c>ICommandSetConfiguration</c>.
    /// </summary>
    /// <seealso cref="ICommandSetConfiguration" />
    public sealed class CommandSetConfiguration : ICommandSetConfiguration
    {
        /// <summary>
        /// Each command is optional; a null entry here leaves the matching command null in the
        /// created command set.
        /// </summary>
        private ICommandConfiguration _SelectCommand;
        private ICommandConfiguration _UpdateCommand;
        private ICommandConfiguration _InsertCommand;
        private ICommandConfiguration _DeleteCommand;

        /// <summary>
        /// Gets or sets the configuration which configures the <c>ISelectCommand</c> to be used during the object construction.
        /// </summary>
        /// <seealso cref="ISelectCommand" />
        public ICommandConfiguration SelectCommand
        {
            get { return _SelectCommand; }
            set { _SelectCommand = value; }
        }

        /// <summary>
        /// Gets or sets the configuration which configures the <c>IUpdateCommand</c> to be used during the object update.
        /// </summary>
        /// <seealso cref="IUpdateCommand"/>
        public ICommandConfiguration UpdateCommand
        {
            get { return _UpdateCommand; }
            set { _UpdateCommand = value; }
        }

        /// <summary>
        /// Gets or sets the configuration which configures the <c>IInsertCommand</c> to be used during the object insertion.
        /// </summary>
        /// <seealso cref="IInsertCommand"/>
        public ICommandConfiguration InsertCommand
        {
            get { return _InsertCommand; }
            set { _InsertCommand = value; }
        }

        /// <summary>
        /// Gets or sets the configuration which configures the <c>IDeleteCommand</c> to be used during the object deletion.
        /// </summary>
        /// <seealso cref="IDeleteCommand"/>
        public ICommandConfiguration DeleteCommand
        {
            get { return _DeleteCommand; }
            set { _DeleteCommand = value; }
        }

        /// <summary>
        /// Creates from the current configuration the command set to be used by the <c>IPersister</c>.
        /// </summary>
        /// <param name="currentContext">The current OverStore context.</param>
        /// <returns>The command set as an instance of <c>ICommandSet</c>.</returns>
        /// <seealso cref="ICommandSet"/>
        public ICommandSet CreateCommandSet(IOverStoreContext currentContext)
        {
            // A new command set and new storage commands are built on every call, so each context
            // gets its own commands. Unset commands stay null instead of throwing, and callers of
            // the command set must cope with a missing command.
            return new CommandSet()
            {
                SelectCommand = SelectCommand == null ? null : SelectCommand.CreateDataStorageCommand(currentContext),
                UpdateCommand = UpdateCommand == null ? null : UpdateCommand.CreateDataStorageCommand(currentContext),
                InsertCommand = InsertCommand == null ? null : InsertCommand.CreateDataStorageCommand(currentContext),
                DeleteCommand = DeleteCommand == null ? null : DeleteCommand.CreateDataStorageCommand(currentContext)
            };
        }
    }
}
