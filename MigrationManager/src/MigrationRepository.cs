/*
 * Keeps the applied-migration history in a table named from the scope name plus "Migrations",
 * using Dapper on the given connection. The constructor checks the scope name and opens the
 * connection. Each query passes the current Transaction, which is null until BeginTransaction and
 * again after Commit or Rollback, so statements then run outside any transaction. Rollback and
 * Commit need an open transaction, since they call it directly before clearing it.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;

namespace MigrationManager
{
    public class MigrationRepository : IMigrationRepository, IDisposable
    {
        public IDbConnection DbConnection { get; private set; }

        public string MigrationScopeName { get; private set; }

        public IDbTransaction Transaction { get; private set; }

        public MigrationRepository(IDbConnection dbConnection, string migrationScopeName)
        {
            // The scope name is pasted into SQL as part of a table name, so only letters, digits
            // and underscores pass. Null or empty is allowed and yields the table "Migrations";
            // "Sales" gives "SalesMigrations" and "Sales-1" throws.
            if (!string.IsNullOrEmpty(migrationScopeName) && !migrationScopeName.All((c) => char.IsLetterOrDigit(c) || c == '_'))
                throw new ArgumentException("Migration scope name may only contain letters, digits and underscores.", nameof(migrationScopeName));

            DbConnection = dbConnection;

            MigrationScopeName = migrationScopeName;

            DbConnection.Open();
        }

        public bool EnsureMigrationTableExists()
        {
            var migrationTableName = $"{MigrationScopeName}Migrations";

            // Matching either TABLE_SCHEMA or TABLE_CATALOG to the connection's database covers
            // MySQL, where the schema is the database, and SQL Server, where the catalog is.
            var migrationTableExists = DbConnection.ExecuteScalar<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE (TABLE_SCHEMA = @schema OR TABLE_CATALOG = @schema) AND TABLE_NAME = @migrationTable", new { schema = DbConnection.Database, migrationTable = migrationTableName }, Transaction) > 0;

            if (!migrationTableExists)
            {
                var sql = "CREATE TABLE " + migrationTableName + " ( Migration NVARCHAR(100) NOT NULL, Timestamp DATETIME NOT NULL ); ";

                return DbConnection.Execute(sql, null, Transaction) != 0;
            }

            return true;
        }

        public string GetLatestMigrationApplied()
        {
            try
            {
                var migrationTableName = $"{MigrationScopeName}Migrations";

                // Descending text order makes the first row the Id that sorts highest, which
                // matches the string comparisons the manager uses. The query is buffered, and
                // FirstOrDefault gives null for an empty table.
                return DbConnection.Query<string>($"SELECT Migration FROM {migrationTableName} ORDER BY Migration DESC", null, this.Transaction, true).FirstOrDefault();
            }
            catch
            {
                // Table doesn't exist - or some other error - just return null
                return null;
            }
        }

        public bool AddAppliedMigration(string migrationId)
        {
            var migrationTableName = $"{MigrationScopeName}Migrations";

            // The timestamp is local server time from DateTime.Now; the method returns true when
            // at least one row was inserted.
            return DbConnection.Execute($"INSERT {migrationTableName} (Migration, Timestamp) VALUES (@migrationId, @timestamp)", new { migrationId = migrationId, timestamp = DateTime.Now }, Transaction) != 0;
        }

        public bool RemoveAppliedMigration(string migrationId)
        {
            var migrationTableName = $"{MigrationScopeName}Migrations";

            // Deletes every row with that Id, so duplicates go together; it returns false when
            // none matched.
            return DbConnection.Execute($"DELETE FROM {migrationTableName} WHERE Migration = @migrationId", new { migrationId = migrationId }, Transaction) != 0;
        }

        public void BeginTransaction()
        {
            Transaction = DbConnection.BeginTransaction();
        }

        public void Rollback()
        {
            // Disposing after Rollback or Commit and nulling the field lets a later
            // BeginTransaction start a fresh one and stops Dispose from rolling back twice.
            Transaction.Rollback();
            Transaction.Dispose();
            Transaction = null;
        }

        public void Commit()
        {
            Transaction.Commit();
            Transaction.Dispose();
            Transaction = null;
        }

        /// <summary>
        /// Disposing with an open transaction rolls it back, never commits it.
        /// </summary>
        public void Dispose()
        {
            if (Transaction != null)
                Rollback();
        }
    }
}
