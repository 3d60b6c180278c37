/*
 * Applies or reverts migrations against a database, reporting each step through MigrationEvent.
 * The constructor discovers the migrations and sorts them by Id. Each run opens one repository
 * transaction, ensures the history table exists and reads the latest recorded Id. UpdateMigrations
 * then runs Up on every migration whose Id sorts after it, and DowngradeMigrations runs Down in
 * reverse on those between a target name and it. Any failed result or exception rolls back the
 * whole transaction, so no migration of that run stays applied or recorded; success commits once
 * at the end. Ids must therefore sort in the order migrations are meant to run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MigrationManager
{
    public class MigrationManager : IMigrationManager
    {
        private DbProviderType _dbProviderType;

        public event EventHandler<MigrationEventArg> MigrationEvent;

        public IAssemblyResolver AssemblyResolver { get; private set; }

        public IMigrationRepository MigrationRepository { get; private set; }

        public IList<Migration> Migrations { get; private set; }

        public MigrationManager(IAssemblyResolver assemblyResolver, IMigrationRepository migrationRepository, DbProviderType dbProviderType, string migrationAssemblyPath)
        {
            AssemblyResolver = assemblyResolver;

            MigrationRepository = migrationRepository;

            // With class-name Ids, "M001_Create" runs before "M002_AddIndex"; the order here
            // drives both the forward and the reverse loops.
            Migrations = AssemblyResolver.DiscoverMigrations(migrationAssemblyPath, dbProviderType).OrderBy((m) => m.Id).ToList();

            _dbProviderType = dbProviderType;
        }

        public bool UpdateMigrations()
        {
            var appliedMigrationCount = 0;

            RaiseMigrationEvent($"Starting update migrations for '{MigrationRepository.MigrationScopeName}'...", SeverityLevel.Information);

            // Opening the transaction first puts table creation, every migration and every history
            // row into one unit that Rollback or Commit settles.
            MigrationRepository.BeginTransaction();

            MigrationRepository.EnsureMigrationTableExists();

            // Null or empty means no history row exists or the table could not be read; the loop
            // below then applies every migration.
            var latestMigrationApplied = MigrationRepository.GetLatestMigrationApplied();

            RaiseMigrationEvent($"Latest migration applied: {(string.IsNullOrEmpty(latestMigrationApplied) ? "No current migrations" : latestMigrationApplied)}", SeverityLevel.Information);

            foreach (var migration in Migrations)
            {
                // The test is a case-insensitive comparison, not a membership check: with latest
                // "M002" and migrations M001, M002 and M003, only M003 runs, and an unapplied Id
                // sorting before "M002" is skipped.
                if (string.IsNullOrEmpty(latestMigrationApplied) || string.Compare(migration.Id, latestMigrationApplied, true) > 0)
                {
                    RaiseMigrationEvent($"  - Applying migration '{migration.Id}'", SeverityLevel.Information);

                    try
                    {
                        // Migrations must issue their commands on this transaction so that
                        // Rollback undoes them.
                        var result = migration.Up(MigrationRepository.Transaction);

                        if (!result.Success)
                        {
                            MigrationRepository.Rollback();

                            MigrationFailed(migration.Id, result.Message);

                            return false;
                        }

                        // A failed history insert is only reported; the run goes on, counts the
                        // migration and can still commit.
                        if (!MigrationRepository.AddAppliedMigration(migration.Id))
                        {
                            RaiseMigrationEvent($"Could not mark migration '{migration.Id}' as applied.", SeverityLevel.Error);
                        }

                        appliedMigrationCount += 1;
                    }
                    catch (Exception ex)
                    {
                        MigrationRepository.Rollback();

                        MigrationFailed(migration.Id, ex);

                        return false;
                    }
                }
            }

            // Reached only when every selected migration succeeded.
            MigrationRepository.Commit();

            // For example a count of 1 gives "Applied 1 migration." and 0 gives "Applied 0
            // migrations.".
            RaiseMigrationEvent($"Applied {appliedMigrationCount} migration{(appliedMigrationCount == 1 ? "" : "s")}.", SeverityLevel.Information);

            return true;
        }

        public bool DowngradeMigrations(string migrationName)
        {
            var removedMigrationCount = 0;

            RaiseMigrationEvent($"Starting downgrade migrations for '{MigrationRepository.MigrationScopeName}'...", SeverityLevel.Information);

            MigrationRepository.BeginTransaction();

            MigrationRepository.EnsureMigrationTableExists();

            var latestMigrationApplied = MigrationRepository.GetLatestMigrationApplied();

            RaiseMigrationEvent($"Latest migration applied: {(string.IsNullOrEmpty(latestMigrationApplied) ? "No current migrations" : latestMigrationApplied)}", SeverityLevel.Information);

            // With no history the transaction is left open here and rolled back only when the
            // repository is disposed.
            if (!string.IsNullOrEmpty(latestMigrationApplied))
            {
                foreach (var migration in Migrations.Reverse())
                {
                    // Both bounds are inclusive and case-insensitive: with latest "M003" and
                    // migrationName "M002", M003 then M002 are reverted and M001 stays. A name
                    // sorting after the latest selects nothing, yet the run still commits.
                    if (string.Compare(migration.Id, latestMigrationApplied, true) <= 0 && string.Compare(migration.Id, migrationName, true) >= 0)
                    {
                        RaiseMigrationEvent($"  - Removing migration '{migration.Id}'", SeverityLevel.Information);

                        try
                        {
                            var result = migration.Down(MigrationRepository.Transaction);

                            if (!result.Success)
                            {
                                MigrationRepository.Rollback();

                                MigrationFailed(migration.Id, result.Message);

                                return false;
                            }

                            // As with the insert in UpdateMigrations, a failed delete is only
                            // reported and the run continues.
                            if (!MigrationRepository.RemoveAppliedMigration(migration.Id))
                            {
                                RaiseMigrationEvent($"Could not mark migration '{migration.Id}' as removed.", SeverityLevel.Error);
                            }

                            RaiseMigrationEvent($"  - Migration '{migration.Id}' removed.", SeverityLevel.Information);

                            removedMigrationCount += 1;
                        }
                        catch (Exception ex)
                        {
                            MigrationRepository.Rollback();

                            MigrationFailed(migration.Id, ex);

                            return false;
                        }
                    }
                }

                MigrationRepository.Commit();
            }

            RaiseMigrationEvent($"Removed {removedMigrationCount} migration{(removedMigrationCount == 1 ? "" : "s")}.", SeverityLevel.Information);

            return true;

        }

        private void MigrationFailed(string migrationId, string reason)
        {
            MigrationFailed(migrationId, reason, null);
        }

        private void MigrationFailed(string migrationId, Exception ex)
        {
            MigrationFailed(migrationId, null, ex);
        }

        /// <summary>
        /// Emits Error events for the failure, the optional reason, and the exception's message and
        /// stack trace. For MySQL it adds a note, because MySQL commits DDL statements implicitly
        /// and the rollback cannot undo them.
        /// </summary>
        private void MigrationFailed(string migrationId, string reason, Exception ex)
        {
            RaiseMigrationEvent($"Failed to apply migration '{migrationId}'. Rolling back.", SeverityLevel.Error);

            if (!string.IsNullOrEmpty(reason))
            {
                RaiseMigrationEvent($"    Reason: {reason}", SeverityLevel.Error);
            }

            if (ex != null)
            {
                RaiseMigrationEvent($"    Exception raised: {ex.Message}", SeverityLevel.Error);
                RaiseMigrationEvent($"    Stack trace: {ex.StackTrace}", SeverityLevel.Error);
            }

            if(_dbProviderType == DbProviderType.MySql)
            {
                RaiseMigrationEvent("If this migration contains a DDL, you will have to manually fix any affected table(s).", SeverityLevel.Information);
            }
        }

        private void RaiseMigrationEvent(string message, SeverityLevel severityLevel)
        {
            // With no subscribers the message is dropped.
            MigrationEvent?.Invoke(this, new MigrationEventArg() { SeverityLevel = severityLevel, Message = message });
        }
    }
}
