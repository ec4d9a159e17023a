namespace OverStore.Configuration.Builder.Fluent
{
    using System;
    using System.Data;
    using OverStore.Configuration.Components;
    using OverStore.Configuration.Storage;
    using OverStore.Runtime.Storage;
    using OverStore.Sql;

    /// <summary>
    /// Provides common extensions for the configuration builder.
    /// </summary>
    public static class CommonExtensions
    {
        /// <summary>
        /// Configures the <see cref="OverStore"/> to log to the <see cref="Console"/>.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <returns>
        /// The storage configuration step.
        /// </returns>
        public static OverStoreConfigurationBuilder.DataStorageStep LogToConsole(this OverStoreConfigurationBuilder.LoggerStep step)
        {
            return step.WithLogger(Component.Logger.ToConsole());
        }

        /// <summary>
        /// Configures the <see cref="OverStore"/> to log to the <see cref="System.Diagnostics.Debugger"/>.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <returns>
        /// The storage configuration step.
        /// </returns>
        public static OverStoreConfigurationBuilder.DataStorageStep LogToDebug(this OverStoreConfigurationBuilder.LoggerStep step)
        {
            // Logs through the Debug logger component.
            return step.WithLogger(Component.Logger.Debug());
        }

        /// <summary>
        /// Configures the <see cref="OverStore"/> to not log any messages.
        /// </summary>
        /// <param name="step">The wizard step.</param>
        /// <returns>
        /// The storage wizard step.
        /// </returns>
        public static OverStoreConfigurationBuilder.DataStorageStep NoLogging(this OverStoreConfigurationBuilder.LoggerStep step)
        {
            // Passes null as the logger, so whatever WithLogger does with a missing logger decides
            // the behavior.
            return step.WithLogger(null);
        }

        /// <summary>
        /// Connects the to database.
        /// </summary>
        /// <typeparam name="TConnection">The type of the connection.</typeparam>
        /// <param name="step">
        /// The current step.
        /// </param>
        /// <param name="connnectionString">
        /// The connection string.
        /// </param>
        /// <param name="commitWithOpenedReaders">
        /// How to handle open reader situations.
        /// </param>
        /// <returns>
        /// The repository definition step.
        /// </returns>
        public static OverStoreConfigurationBuilder.RepositoryStep ConnectToDatabase<TConnection>(this OverStoreConfigurationBuilder.DataStorageStep step,
            string connnectionString,
            ProcessOpenedReadersMode commitWithOpenedReaders)
            where TConnection : IDbConnection
        {
            if (step == null)
            {
                throw new ArgumentNullException("step");
            }

            // An empty connection string is rejected like a null one, still reported as
            // ArgumentNullException.
            if (string.IsNullOrEmpty(connnectionString))
            {
                throw new ArgumentNullException("connnectionString");
            }

            // SQL formatting is left unset here; the overload below supplies it.
            var storageConfig = new AdoNetStorageConfiguration<TConnection>
                                {
                                    CommitWithOpenedReadersMode = commitWithOpenedReaders,
                                    ConnectionString = connnectionString
                                };

            return step.WithDataStorage(storageConfig);
        }

        /// <summary>
        /// Connects the to database.
        /// </summary>
        /// <typeparam name="TConnection">The type of the connection.</typeparam>
        /// <param name="step">The current step.</param>
        /// <param name="connnectionString">The connection string.</param>
        /// <param name="commitWithOpenedReaders">How to handle open reader situations.</param>
        /// <param name="formatting">The formatting to use in SQL statements.</param>
        /// <returns>The repository definition wizard step.</returns>
        public static OverStoreConfigurationBuilder.RepositoryStep ConnectToDatabase<TConnection>(this OverStoreConfigurationBuilder.DataStorageStep step, string connnectionString, ProcessOpenedReadersMode commitWithOpenedReaders, SqlFormatting formatting)
            where TConnection : IDbConnection
        {
            if (step == null)
            {
                throw new ArgumentNullException("step");
            }

            // Formatting is checked before the connection string, so when both are missing the
            // formatting error is reported.
            if (formatting == null)
            {
                throw new ArgumentNullException("formatting");
            }

            if (string.IsNullOrEmpty(connnectionString))
            {
                throw new ArgumentNullException("connnectionString");
            }

            var storageConfig = new AdoNetStorageConfiguration<TConnection>
                                {
                                    CommitWithOpenedReadersMode = commitWithOpenedReaders,
                                    ConnectionString = connnectionString,
                                    SqlFormatting = formatting
                                };

            return step.WithDataStorage(storageConfig);
        }
    }
}
