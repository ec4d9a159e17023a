/*
 * Tests session-factory behaviour on a configuration that has SQLite storage and no repositories.
 * Configure takes the logger as a parameter, so one test can log to the console and another can
 * pass null. The console test redirects Console.Out to count storage disposal messages from each
 * session. The other test checks that a type without a repository is rejected on save, load and
 * read.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using OverStore.Configuration;
using OverStore.Configuration.Builder.Fluent;
using OverStore.Configuration.ComponentModel;
using OverStore.Configuration.Storage;
using OverStore.Exceptions;
using OverStore.Runtime.Logger;
using OverStore.Runtime.Storage;
using Xunit;

namespace OverStore.Tests
{
    /// <summary>
    /// Console.Out is process-wide. Classes in the same xUnit collection never run in parallel, so
    /// the redirect cannot catch other tests' output.
    /// </summary>
    [Collection("Console")]
    public class SessionFactoryTests : IDisposable
    {
        /// <summary>
        /// No repository is registered for this type.
        /// </summary>
        private sealed class Unmapped
        {
        }

        private readonly TestDatabase _Database = new TestDatabase("CREATE TABLE Empty (Id INTEGER)");

        private OverStoreConfiguration Configure(IComponentConfiguration<ILogger> logger)
        {
            return OverStoreFluent.Configure()
                .WithLogger(logger)
                .WithDataStorage(new AdoNetStorageConfiguration<SqliteConnection>
                {
                    ConnectionString = _Database.ConnectionString,
                    CommitWithOpenedReadersMode = ProcessOpenedReadersMode.ForciblyCloseReaders
                })
                .End();
        }

        public void Dispose()
        {
            _Database.Dispose();
        }

        [Fact]
        public void EachSessionHasItsOwnStorageAndLogsToTheConfiguredConsole()
        {
            var configuration = Configure(SingletonConfiguration<ILogger, ConsoleLogger>.Value);
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                var first = configuration.CreateSession();
                var second = configuration.CreateSession();
                Assert.NotSame(first, second);

                first.Dispose();
                // Disposing the first session logs exactly one disposal, so each session owns its
                // own storage.
                Assert.Single(Regex.Matches(output.ToString(), "Disposing ADO.NET Storage."));
                second.Dispose();
                Assert.Equal(2, Regex.Matches(output.ToString(), "Disposing ADO.NET Storage.").Count);
            }
            finally
            {
                // Restores the real console even when an assertion fails.
                Console.SetOut(original);
            }
        }

        [Fact]
        public void TypeWithoutRepositoryIsRejectedByName()
        {
            using (var session = Configure(null).CreateSession())
            {
                var error = Assert.Throws<TypePersistenceNotSupportedException>(() => session.Save(new Unmapped()));
                // The error message names the rejected type by its full name.
                Assert.Contains(typeof(Unmapped).FullName, error.Message);
                Assert.Throws<TypePersistenceNotSupportedException>(() => session.GetByIdentifier<Unmapped, int>(1));
                Assert.Throws<TypePersistenceNotSupportedException>(() => session.CreateReader<Unmapped>());
            }
        }
    }
}
