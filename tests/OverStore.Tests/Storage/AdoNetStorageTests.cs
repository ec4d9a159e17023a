/*
 * Integration tests run AdoNetStorage against a SQLite file made by TestDatabase, using
 * SqlServerFormatting and an OperationScopeManager. They cover commit and rollback of plain and
 * nested scopes, reading rows into records, how AdoCommandResultType and ResultComposition choose
 * the returned record, parameter validation errors, and a scope that ends while a reader is still
 * open. xUnit makes a new class instance for each test, so every test gets a fresh database file,
 * which Dispose deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;
using OverStore.Runtime;
using OverStore.Runtime.Storage;
using OverStore.Scoping.Manager;
using OverStore.Sql;
using Xunit;

namespace OverStore.Tests.Storage
{
    /// <summary>
    /// SQLite connection that keeps every instance made, so a test can see which are still open.
    /// </summary>
    public sealed class TrackedSqliteConnection : SqliteConnection
    {
        /// <summary>
        /// The list is static and never cleared, so the connection count asserted later holds only
        /// because a single test constructs this type.
        /// </summary>
        public static readonly List<TrackedSqliteConnection> Created = new List<TrackedSqliteConnection>();

        public TrackedSqliteConnection()
        {
            Created.Add(this);
        }
    }

    public class AdoNetStorageTests : IDisposable
    {
        /// <summary>
        /// Row 2 holds a NULL Name, which the read test uses to check DBNull handling.
        /// </summary>
        private readonly TestDatabase _Database = new TestDatabase(
            "CREATE TABLE Item (Id INTEGER PRIMARY KEY, Name TEXT NULL); INSERT INTO Item VALUES (1, 'one'), (2, NULL), (3, 'three');");

        /// <summary>
        /// Readers are force-closed by default; only the reader-mode test passes another mode.
        /// </summary>
        private AdoNetStorage<SqliteConnection> CreateStorage(ProcessOpenedReadersMode mode = ProcessOpenedReadersMode.ForciblyCloseReaders)
        {
            return new AdoNetStorage<SqliteConnection>(_Database.ConnectionString, mode, null, new SqlServerFormatting(), new OperationScopeManager());
        }

        private static AdoNetCommand Command(string sql, AdoCommandResultType resultType, params AdoNetParameter[] parameters)
        {
            return new AdoNetCommand(sql, CommandType.Text, parameters, resultType, null);
        }

        /// <summary>
        /// Id is declared non-nullable and Name nullable; the names match the keys of the records
        /// built by Values.
        /// </summary>
        private static readonly AdoNetCommand Insert = Command("INSERT INTO Item (Id, Name) VALUES (@Id, @Name)", AdoCommandResultType.OutputParameters,
            new AdoNetParameter("Id", false, DbType.Int64), new AdoNetParameter("Name", true, DbType.String));

        private static readonly AdoNetCommand SelectAll = Command("SELECT Id, Name FROM Item ORDER BY Id", AdoCommandResultType.DataReaderResultSet);

        /// <summary>
        /// Builds the parameter source for Insert, with keys Id and Name.
        /// </summary>
        private static IRecord Values(object id, string name)
        {
            return new DictionaryRecord(new Dictionary<string, object> { { "Id", id }, { "Name", name } });
        }

        public void Dispose()
        {
            _Database.Dispose();
        }

        [Fact]
        public void ScopeCommitsWhenCompletedAndRollsBackOtherwise()
        {
            // The tracked type lets the test count the connections the storage creates and check
            // their state.
            using (var storage = new AdoNetStorage<TrackedSqliteConnection>(_Database.ConnectionString, ProcessOpenedReadersMode.ForciblyCloseReaders, null, new SqlServerFormatting(), new OperationScopeManager()))
            {
                int affected;
                using (var scope = storage.OpenScope())
                {
                    // Row 4 is written inside a completed scope, so it is committed and one row is
                    // reported as affected.
                    storage.Execute(Insert, Values(4, "four"), out affected);
                    scope.Complete();
                }
                Assert.Equal(1, affected);
                // This scope ends without Complete, so the row with Id 5 is rolled back.
                using (storage.OpenScope())
                {
                    storage.Execute(Insert, Values(5, "five"), out affected);
                }
                // Each scope closes its connection when it exits.
                Assert.Equal(2, TrackedSqliteConnection.Created.Count);
                Assert.All(TrackedSqliteConnection.Created, c => Assert.Equal(ConnectionState.Closed, c.State));
            }
            // Checked through a separate connection after the storage has been disposed.
            Assert.Equal(1L, _Database.Scalar("SELECT COUNT(*) FROM Item WHERE Id = 4"));
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Item WHERE Id = 5"));
        }

        [Fact]
        public void NestedScopeThatIsNotCompletedRollsBackTheOutermostScope()
        {
            using (var storage = CreateStorage())
            {
                int affected;
                using (var outer = storage.OpenScope())
                {
                    // The inner scope is disposed without Complete, so even the completed outer
                    // scope does not keep row 4.
                    using (storage.OpenScope())
                        storage.Execute(Insert, Values(4, "four"), out affected);
                    outer.Complete();
                }
                using (var outer = storage.OpenScope())
                {
                    // Here both scopes complete, so row 5 survives.
                    using (var inner = storage.OpenScope())
                    {
                        storage.Execute(Insert, Values(5, "five"), out affected);
                        inner.Complete();
                    }
                    outer.Complete();
                }
            }
            Assert.Equal(0L, _Database.Scalar("SELECT COUNT(*) FROM Item WHERE Id = 4"));
            Assert.Equal(1L, _Database.Scalar("SELECT COUNT(*) FROM Item WHERE Id = 5"));
        }

        [Fact]
        public void ReadAllReturnsRowsAsTypedRecordsWithNullsForDbNull()
        {
            using (var storage = CreateStorage())
            {
                // Read through the IDataStorage interface; the empty record serves as the
                // parameter source because the query takes no parameters.
                var result = ((IDataStorage)storage).ReadAll(SelectAll, EmptyTypedRecord.Value);
                var rows = result.ToList();

                // Names are matched regardless of case (ID and name), and SQLite INTEGER values
                // come back as Int64.
                Assert.Equal(new long[] { 1, 2, 3 }, rows.Select(r => r.GetInt64("ID")));
                Assert.Equal("one", rows[0].GetString("name"));
                // A DBNull cell reads as null, yet its name is still present in the record.
                Assert.Null(rows[1].GetValue("Name"));
                Assert.True(rows[1].ContainsName("Name"));
                Assert.False(rows[1].ContainsName("Missing"));
                // The result runs the command again on each enumeration.
                _Database.Execute("DELETE FROM Item WHERE Id = 3");
                Assert.Equal(2, result.Count());
            }
        }

        [Fact]
        public void CommandResultTypeChoosesTheRecord()
        {
            var id = new AdoNetParameter("Id", false, DbType.Int64);
            const string sql = "SELECT @Id + 1 AS Id, 'row' AS Name";
            // Input Id is 1, so the query returns Id 2 together with Name row.
            var parameters = new DictionaryRecord("Id", 1L);
            using (var storage = CreateStorage())
            {
                int affected;
                // A reader result set yields the first row's values, so Id is 2, and affected is 1
                // here but 0 when no row comes back.
                var resultSet = storage.Execute(Command(sql, AdoCommandResultType.DataReaderResultSet, id), parameters, out affected);
                Assert.Equal(2L, resultSet.GetInt64("Id"));
                Assert.Equal(1, affected);

                var preferResultSet = storage.Execute(Command(sql, AdoCommandResultType.MergePreferResultSet, id), parameters, out affected);
                Assert.Equal(2L, preferResultSet.GetInt64("Id"));
                Assert.Equal("row", preferResultSet.GetString("Name"));

                // Preferring output parameters keeps the input Id 1 over the row's 2, while Name
                // still comes from the row because no parameter has that name.
                var preferParameters = storage.Execute(Command(sql, AdoCommandResultType.MergePreferOutputParameters, id), parameters, out affected);
                Assert.Equal(1L, preferParameters.GetInt64("Id"));
                Assert.Equal("row", preferParameters.GetString("Name"));

                // The query returns no row (1 is not greater than 5), yet the record still holds
                // Id 1 from the parameters and contains no Name.
                var outputParameters = storage.Execute(Command("SELECT 1 WHERE @Id > 5", AdoCommandResultType.OutputParameters, id), parameters, out affected);
                Assert.Equal(1L, outputParameters.GetInt64("Id"));
                Assert.False(outputParameters.ContainsName("Name"));

                // Id + 100 is 101, which matches no row, so the shared empty record is returned
                // and affected is 0.
                var noRow = storage.Execute(Command("SELECT Id FROM Item WHERE Id = @Id + 100", AdoCommandResultType.DataReaderResultSet, id), parameters, out affected);
                Assert.Same(EmptyTypedRecord.Value, noRow);
                Assert.Equal(0, affected);
            }
        }

        [Fact]
        public void ScriptCompositionPrefersTheRecordItNames()
        {
            // The two commands overlap on A (1 against 2), and only the first supplies B.
            var first = Command("SELECT 1 AS A, 10 AS B", AdoCommandResultType.DataReaderResultSet);
            var second = Command("SELECT 2 AS A", AdoCommandResultType.DataReaderResultSet);
            using (var storage = CreateStorage())
            {
                int affected;
                var preferFirst = storage.Execute(new AdoNetScript(first, second, ResultComposition.MergePreferFirst), EmptyTypedRecord.Value, out affected);
                // Preferring the second takes A = 2 from it but still keeps B = 10 from the first,
                // since the second has no B.
                var preferSecond = storage.Execute(new AdoNetScript(first, second, ResultComposition.MergePreferSecond), EmptyTypedRecord.Value, out affected);

                Assert.Equal(1L, preferFirst.GetInt64("A"));
                Assert.Equal(2L, preferSecond.GetInt64("A"));
                Assert.Equal(10L, preferSecond.GetInt64("B"));
                // The script reports 2 for its two one-row commands.
                Assert.Equal(2, affected);
            }
        }

        [Fact]
        public void MissingParameterOrDisallowedNullFailsWithTheParameterName()
        {
            using (var storage = CreateStorage())
            {
                int affected;
                // The record lacks Name, and the error message names the missing parameter.
                var missing = Assert.Throws<PersistingRuntimeException>(() => storage.Execute(Insert, new DictionaryRecord("Id", 9L), out affected));
                Assert.Contains("parameter with name Name is missing", missing.Message);
                // Id is null although its parameter was declared non-nullable.
                var notNull = Assert.Throws<PersistingRuntimeException>(() => storage.Execute(Insert, Values(null, "none"), out affected));
                Assert.Contains("Id does not allow null", notNull.Message);
            }
        }

        [Fact]
        public void ScopeEndingWithAnOpenReaderFollowsTheReadersMode()
        {
            using (var storage = CreateStorage(ProcessOpenedReadersMode.ForciblyCloseReaders))
            {
                // The scope is not wrapped in using, so it can be disposed while the enumerator is
                // still open.
                var scope = storage.OpenScope();
                using (var rows = storage.ReadAll(SelectAll, EmptyTypedRecord.Value).GetEnumerator())
                {
                    Assert.True(rows.MoveNext());
                    scope.Complete();
                    scope.Dispose();
                    // Rows 2 and 3 remain, but the forced close ends the enumeration.
                    Assert.False(rows.MoveNext());
                }
            }
            using (var storage = CreateStorage(ProcessOpenedReadersMode.ThrowException))
            {
                var scope = storage.OpenScope();
                using (var rows = storage.ReadAll(SelectAll, EmptyTypedRecord.Value).GetEnumerator())
                {
                    Assert.True(rows.MoveNext());
                    scope.Complete();
                    // In ThrowException mode, disposing the scope over an open reader throws; the
                    // enumerator is disposed afterwards by the using block.
                    Assert.Throws<PersistingRuntimeException>(() => scope.Dispose());
                }
            }
        }
    }
}
