// Part of the SQL Server stand-in over SQLite: a command that turns the T-SQL these projects send
// into SQLite's dialect before running it.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerCommand : DbCommand
    {
        private const RegexOptions IgnoreCase = RegexOptions.IgnoreCase;
        private readonly SqliteCommand _inner;
        private SqlServerConnection _connection;
        private SqlServerTransaction _transaction;

        internal SqlServerCommand(SqlServerConnection connection)
        {
            _connection = connection;
            _inner = connection.Inner.CreateCommand();
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout
        {
            get => _inner.CommandTimeout;
            set => _inner.CommandTimeout = value;
        }

        public override CommandType CommandType
        {
            get => _inner.CommandType;
            set => _inner.CommandType = value;
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get => _inner.UpdatedRowSource;
            set => _inner.UpdatedRowSource = value;
        }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (SqlServerConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set => _transaction = (SqlServerTransaction)value;
        }

        public override void Cancel() => _inner.Cancel();

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public override int ExecuteNonQuery() => Prepared().ExecuteNonQuery();

        public override object ExecuteScalar() => Prepared().ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlServerDataReader(Prepared().ExecuteReader(behavior));
        }

        /// <summary>
        /// Parameter names are matched without regard to case, as SQL Server does, by lower-casing
        /// them both in the text and in the collection.
        /// </summary>
        private SqliteCommand Prepared()
        {
            _inner.Connection = _connection.Inner;
            _inner.Transaction = _transaction?.Inner;
            _inner.CommandText = Translate(CommandText);
            foreach (SqliteParameter parameter in _inner.Parameters)
                parameter.ParameterName = "@" + parameter.ParameterName.TrimStart('@').ToLowerInvariant();
            return _inner;
        }

        /// <summary>
        /// Rewrites the T-SQL these projects send: INSERT without INTO, [dbo]. names, VARBINARY(MAX),
        /// PRIMARY KEY CLUSTERED, an index declared inside CREATE TABLE, INFORMATION_SCHEMA.TABLES
        /// and the default constraints of added columns; text columns compare without regard to case,
        /// as under SQL Server's default collation.
        /// </summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\[dbo\]\.", "", IgnoreCase);
            sql = Regex.Replace(sql, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", IgnoreCase);
            sql = Regex.Replace(sql, @"VARBINARY\(MAX\)", "BLOB", IgnoreCase);
            sql = Regex.Replace(sql, @"PRIMARY KEY CLUSTERED", "PRIMARY KEY", IgnoreCase);
            sql = Regex.Replace(sql, @"(NVARCHAR\(\d+\))", "$1 COLLATE NOCASE", IgnoreCase);
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES", "(SELECT name AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, 'main' AS TABLE_CATALOG FROM sqlite_master WHERE type = 'table')", IgnoreCase);
            // A default added with a column is a constraint that the column depends on: it is kept
            // as an index under its name (or one made up, as SQL Server does for an unnamed one),
            // so that SQLite refuses to drop the column until the constraint is dropped.
            sql = Regex.Replace(sql, @"ALTER TABLE\s+(\S+)\s+ADD\s+(\S+)\s[^;]*?(?:CONSTRAINT\s+(\S+)\s+)?DEFAULT\s[^;]*;?", m =>
            {
                string tableName = m.Groups[1].Value, columnName = m.Groups[2].Value;
                var name = m.Groups[3].Success ? m.Groups[3].Value : $"[DF__{tableName.Trim('[', ']')}__{columnName.Trim('[', ']')}]";
                return $"{m.Value.TrimEnd(';')}; CREATE INDEX {name} ON {tableName} ({columnName});";
            }, IgnoreCase);
            sql = Regex.Replace(sql, @"ALTER TABLE\s+\S+\s+DROP CONSTRAINT\s+([^;\s]+)\s*;?", "DROP INDEX $1;", IgnoreCase);

            var table = Regex.Match(sql, @"CREATE TABLE\s+(\S+)", IgnoreCase);
            var index = Regex.Match(sql, @",\s*INDEX\s+(\S+)\s*(\([^)]*\))", IgnoreCase);
            if (table.Success && index.Success)
                sql = sql.Remove(index.Index, index.Length).TrimEnd().TrimEnd(';') + $"; CREATE INDEX {index.Groups[1].Value} ON {table.Groups[1].Value} {index.Groups[2].Value};";

            return Regex.Replace(sql, @"@(\w+)", m => "@" + m.Groups[1].Value.ToLowerInvariant());
        }
    }
}
