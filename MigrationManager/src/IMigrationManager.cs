/*
 * Contract for running migrations forward or back, with progress and errors reported through an
 * event.
 */
using System;
using System.Collections.Generic;

namespace MigrationManager
{
    public interface IMigrationManager
    {
        event EventHandler<MigrationEventArg> MigrationEvent;

        IList<Migration> Migrations { get; }

        bool UpdateMigrations();

        bool DowngradeMigrations(string migrationName);
    }
}
