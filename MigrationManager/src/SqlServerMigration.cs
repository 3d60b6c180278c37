namespace MigrationManager
{
    /// <summary>
    /// Base class a migration derives from to be found for SQL Server runs.
    /// </summary>
    public abstract class SqlServerMigration : Migration
    {
        protected SqlServerMigration() : base()
        {
        }
    }
}
