// Stand-in for a SQL Server connection: SQL Server cannot run on these machines. This is a SQLite
// connection whose commands read SQL Server's SCOPE_IDENTITY() as SQLite's last_insert_rowid(), so
// that the identity query of the library's SQL Server formatting runs on SQLite, and accept the
// table-qualified SET targets of an UPDATE statement ([Table].[Column] = ...), which SQL Server takes
// and SQLite does not, by dropping the [Table]. before each of them. Only the tests compile it.
using System;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace OverStore.Stubs
{
    public sealed class SqlServerIdentitySqliteConnection : SqliteConnection
    {
        public override SqliteCommand CreateCommand()
        {
            return new IdentityCommand { Connection = this, CommandTimeout = DefaultTimeout, Transaction = Transaction };
        }

        private sealed class IdentityCommand : SqliteCommand
        {
            public override string CommandText
            {
                get { return base.CommandText; }
                set { base.CommandText = value == null ? null : WithUnqualifiedSetTargets(value.Replace("SCOPE_IDENTITY()", "last_insert_rowid()", StringComparison.OrdinalIgnoreCase)); }
            }

            /// <summary>
            /// In an UPDATE statement, drops the table name before each target of its SET clause.
            /// </summary>
            private static string WithUnqualifiedSetTargets(string text)
            {
                var set = text.IndexOf(" SET ", StringComparison.OrdinalIgnoreCase);
                if (!text.TrimStart().StartsWith("UPDATE ", StringComparison.OrdinalIgnoreCase) || set < 0)
                    return text;
                var where = text.IndexOf(" WHERE ", set, StringComparison.OrdinalIgnoreCase);
                var end = where < 0 ? text.Length : where;
                var targets = Regex.Replace(text.Substring(set, end - set), @"\[[^\]]*\]\.(?=\[[^\]]*\]\s*=)", string.Empty);
                return text.Substring(0, set) + targets + text.Substring(end);
            }
        }
    }
}
