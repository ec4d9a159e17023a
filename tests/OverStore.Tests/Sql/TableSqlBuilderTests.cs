/*
 * Tests check the SQL text a Table schema produces through a SqlFormatting, covering CRUD
 * statements, schema qualification, the last-identity query, and how generated, mutable and
 * skip-on-update columns shape INSERT and UPDATE. The expected strings show the shared
 * conventions: every name is bracket-quoted, columns in SET and WHERE are qualified with the table
 * name, and the key is matched against a parameter carrying the orig__ prefix.
 */
using System;
using OverStore.Sql;
using OverStore.Sql.TableSchema;
using Xunit;

namespace OverStore.Tests.Sql
{
    public class TableSqlBuilderTests
    {
        private static Table Person()
        {
            // Builds an immutable key Id plus a Name and a nullable Age column; both the CRUD and
            // the schema tests use this shape.
            return new Table { Name = "Person" }.Key<int>("Id").Column<string>("Name").NullableColumn<int?>("Age");
        }

        [Theory]
        [InlineData(typeof(SqlServerFormatting))]
        [InlineData(typeof(SqlServerCeFormatting))]
        public void BuildsCrudStatementsForTable(Type formattingType)
        {
            // InlineData can only carry the type, so the formatting is created here; both
            // formattings must yield the very same text for these statements.
            var formatting = (SqlFormatting)Activator.CreateInstance(formattingType);
            var table = Person();

            // SELECT aliases each column to its own name, and the single-row form filters on the
            // key through @orig__Id.
            Assert.Equal("SELECT [Person].[Id] AS [Id], [Person].[Name] AS [Name], [Person].[Age] AS [Age] FROM [Person] WHERE [Person].[Id] = @orig__Id",
                table.CreateSelectSingleStatement(formatting));
            // The immutable key is inserted from @orig__Id while the other columns bind to
            // parameters named like the column.
            Assert.Equal("INSERT INTO [Person] ([Id], [Name], [Age]) VALUES ( @orig__Id, @Name, @Age )",
                table.CreateInsertStatement(formatting));
            // Only non-key columns appear in SET, because Id is an immutable key.
            Assert.Equal("UPDATE [Person] SET [Person].[Name] = @Name, [Person].[Age] = @Age WHERE [Person].[Id] = @orig__Id",
                table.CreateUpdateStatement(formatting));
            Assert.Equal("DELETE FROM [Person] WHERE [Person].[Id] = @orig__Id",
                table.CreateDeleteStatement(formatting));
            Assert.Equal("SELECT [Person].[Id] AS [Id], [Person].[Name] AS [Name], [Person].[Age] AS [Age] FROM [Person]",
                table.CreateSelectAllStatement(formatting));
        }

        [Fact]
        public void SchemasAreKeptOnlyWhereTheFormattingSupportsThem()
        {
            Assert.True(new SqlServerFormatting().SupportSqlSchemas);
            // Server formatting keeps the schema part, giving [dbo].[Person].
            Assert.Equal("[dbo].[Person]", new SqlServerFormatting().Table("dbo", "Person"));
            Assert.False(new SqlServerCeFormatting().SupportSqlSchemas);
            // CE formatting drops the schema argument and quotes the table name alone.
            Assert.Equal("[Person]", new SqlServerCeFormatting().Table("dbo", "Person"));
            // Statements never qualify the table with a schema.
            Assert.StartsWith("DELETE FROM [Person] ", Person().CreateDeleteStatement(new SqlServerFormatting()));
        }

        [Fact]
        public void LastIdentityIsReadUnderTheNewIdentifierNameForTheCompositeInsert()
        {
            // DbGeneratedKey marks Id as filled by the database rather than by the caller.
            var table = new Table { Name = "Person" }.DbGeneratedKey<int>("Id").Column<string>("Name");

            Assert.True(new SqlServerFormatting().SupportsCompositeCommands);
            Assert.False(new SqlServerCeFormatting().SupportsCompositeCommands);
            // The identity value is aliased as new__ plus the key name, here new__Id.
            Assert.Equal("SELECT @@Identity AS new__Id", table.CreateSelectLastIdentity(new SqlServerCeFormatting()));
            // A table with no key has nothing to read an identity into, and the call throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new Table { Name = "Log" }.Column<string>("Text").CreateSelectLastIdentity(new SqlServerFormatting()));
        }

        [Fact]
        public void DatabaseGeneratedKeyIsLeftOutOfTheInsert()
        {
            var table = new Table { Name = "Ticket" }.DbGeneratedKey<int>("Id").Column<string>("Subject");

            // The generated key is left out of both the column list and the VALUES list.
            Assert.Equal("INSERT INTO [Ticket] ([Subject]) VALUES ( @Subject )", table.CreateInsertStatement(new SqlServerFormatting()));
        }

        [Fact]
        public void UpdateSetsOnlyMutableKeysAndColumnsNotSkipped()
        {
            var formatting = new SqlServerFormatting();
            // Code is a mutable key, Created is skipped on update, and Version is bound through
            // the result-set name Ver while its column name stays Version.
            var table = new Table { Name = "Code" }
                .WithColumn(new Key<string> { Name = "Code", IsMutable = true })
                .WithColumn(new Column<DateTime> { Name = "Created", SkipOnUpdate = true })
                .WithColumn(new Column<long> { Name = "Version", ResultSetName = "Ver" });

            // The mutable key is set from @Code and still located through @orig__Code; Created is
            // absent, and Version takes @Ver.
            Assert.Equal("UPDATE [Code] SET [Code].[Code] = @Code, [Code].[Version] = @Ver WHERE [Code].[Code] = @orig__Code",
                table.CreateUpdateStatement(formatting));
            // A mutable key is inserted from its current value, an immutable one from its original identifier.
            Assert.Equal("INSERT INTO [Code] ([Code], [Created], [Version]) VALUES ( @Code, @Created, @Ver )",
                table.CreateInsertStatement(formatting));

            var keyOnly = new Table { Name = "Tag" }.Key<string>("Name");
            Assert.Equal("UPDATE [Tag] SET  WHERE [Tag].[Name] = @orig__Name", keyOnly.CreateUpdateStatement(formatting));
        }
    }
}
