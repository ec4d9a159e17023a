/*
 * Builds a Table schema description through a fluent chain. The constructor registers a new empty
 * Table as a service. Each PrimaryKey or Column call appends one column to that table and returns
 * the same builder, so calls can be chained. End passes control to a new TPreviousStep linked back
 * to this builder, and GetTable reads the table that was built up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverStore.Sql;
using OverStore.Sql.TableSchema;

namespace OverStore.Configuration.Builder
{
    public class TableBuilder<TInstance, TIdentifier, TPreviousStep> : BuilderStepBase
        where TInstance : class
        where TPreviousStep : BuilderStepBase, new()
    {
        public TableBuilder(string name, SqlFormattingOptions sqlFormattingOptions)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (Object.ReferenceEquals(sqlFormattingOptions, null)) throw new ArgumentNullException("sqlFormattingOptions");

            var table = new Table();
            table.Name = name;
            table.Columns = new List<ColumnBase>();
            RegisterService(table);
        }

        public TableBuilder<TInstance, TIdentifier, TPreviousStep> PrimaryKey<TColumnType>(string name, bool isMutable, bool isDBGenerated)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            var table = GetService<Table>();

            // A database-generated key is left out of inserts and an immutable key is left out of
            // updates; for example, "Id" gets the original identifier name "orig__Id".
            var key = new Key<TColumnType>
            {
                Name = name,
                IsMutable = isMutable,
                OriginalIdentifierName = "orig__" + name,
                IsDatabaseGenerated = isDBGenerated,
                SkipOnInsert = isDBGenerated,
                SkipOnUpdate = !isMutable
            };

            // A null column list counts as empty, and columns keep the order of the calls. Names
            // are not checked for duplicates.
            table.Columns = (table.Columns ?? Enumerable.Empty<ColumnBase>())
                .Concat(new[] { key }).ToList();


            return this;
        }

        public TableBuilder<TInstance, TIdentifier, TPreviousStep> PrimaryKey<TColumnType>(string name, bool isDatabaseGenerated)
        {
            // This overload always makes the key immutable, so it is skipped on update.
            return PrimaryKey<TColumnType>(name, false, isDatabaseGenerated);
        }

        public TableBuilder<TInstance, TIdentifier, TPreviousStep> Column<TColumnType>(string name, bool allowNull, bool skipOnInsert, bool skipOnUpdate)
        {
            if (String.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            var table = GetService<Table>();

            var column = new Column<TColumnType>
            {
                AllowNull = allowNull,
                Name = name,
                SkipOnInsert = skipOnInsert,
                SkipOnUpdate = skipOnUpdate,
            };

            table.Columns = (table.Columns ?? Enumerable.Empty<ColumnBase>())
                .Concat(new[] { column }).ToList();

            return this;
        }

        public TableBuilder<TInstance, TIdentifier, TPreviousStep> Column<TColumnType>(string name, bool allowNull)
        {
            return Column<TColumnType>(name, allowNull, false, false);
        }

        public TPreviousStep End()
        {
            // The new step keeps this builder as PreviousStep, so it can still reach the built
            // table.
            return new TPreviousStep { PreviousStep = this };
        }

        internal Table GetTable()
        {
            return GetService<Table>();
        }
    }
}
