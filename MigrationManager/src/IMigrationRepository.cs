/*
 * Storage of applied migration ids plus a single transaction that migrations run inside;
 * BeginTransaction must come before Commit, Rollback or any use of Transaction.
 */
using System.Data;

namespace MigrationManager
{
    public interface IMigrationRepository
    {
        string MigrationScopeName { get; }

        IDbTransaction Transaction { get; }

        string GetLatestMigrationApplied();

        bool EnsureMigrationTableExists();

        bool AddAppliedMigration(string migrationId);

        bool RemoveAppliedMigration(string migrationId);

        void BeginTransaction();

        void Rollback();

        void Commit();
    }
}
