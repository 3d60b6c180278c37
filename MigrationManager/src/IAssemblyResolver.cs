/*
 * Finds and instantiates migrations in an assembly file for a given provider.
 */
using System.Collections.Generic;

namespace MigrationManager
{
    public interface IAssemblyResolver
    {
        IList<Migration> DiscoverMigrations(string migrationAssemblyPath, DbProviderType dbProviderType);
    }
}
