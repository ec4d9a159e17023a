// Stand-in for a SQL Server connection: SQL Server cannot run on these machines. This is a SQLite
// connection whose commands read SQL Server's @@Identity as SQLite's last_insert_rowid(), so that the
// identity query of the library's SQL Server formatting runs on SQLite. Only the tests compile it.
using System;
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
                set { base.CommandText = value == null ? null : value.Replace("@@Identity", "last_insert_rowid()", StringComparison.OrdinalIgnoreCase); }
            }
        }
    }
}
