// Stand-in for a SQL Server connection (SqlConnection), which can't be had here: an ADO.NET
// connection over SQLite (Microsoft.Data.Sqlite) that takes the T-SQL sent by the SQL Server
// repositories, the SQL Server migrations and MigrationRepository and does with it what SQL Server
// would.
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// A SQLite database that answers as SQL Server does; foreign keys are enforced, as there.
    /// </summary>
    public class SqlServerConnection : DbConnection
    {
        internal SqliteConnection Inner { get; }

        public SqlServerConnection(string sqliteConnectionString)
        {
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder(sqliteConnectionString) { ForeignKeys = true }.ConnectionString);
        }

        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = value;
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Close() => Inner.Close();

        public override void Open() => Inner.Open();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlServerTransaction(this, Inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand() => new SqlServerCommand(this);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Hands back the connection that began it, as the migrations send their SQL through it.
    /// </summary>
    public class SqlServerTransaction : DbTransaction
    {
        private readonly SqlServerConnection _connection;

        internal SqliteTransaction Inner { get; }

        internal SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => _connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
