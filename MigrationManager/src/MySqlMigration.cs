namespace MigrationManager
{
    /// <summary>
    /// Base class a migration derives from to be found for MySQL runs.
    /// </summary>
    public abstract class MySqlMigration : Migration
    {
        protected MySqlMigration() : base()
        {
        }
    }
}
