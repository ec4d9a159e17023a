namespace OverStore.Configuration.Logger
{
    using System.Data.SqlClient;

    using OverStore.Configuration.ComponentModel;
    using OverStore.Configuration.Mapping;
    using OverStore.Configuration.Mapping.Elements;
    using OverStore.Configuration.TableSchema;
    using OverStore.Runtime.Logger;

    /// <summary>
    /// Use that class to configure a console logger. That logger is just a stub
    /// a must be used only when registering an implementation is no matter.
    /// </summary>
    public sealed class ConsoleLoggerConfiguration : SingletonConfiguration<ILogger, ConsoleLogger>
    {
    }
}
