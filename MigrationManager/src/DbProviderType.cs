/*
 * Database engines a migration run can target; each selects a migration base class.
 */
namespace MigrationManager
{
    public enum DbProviderType
    {
        SqlServer,
        MySql
    }
}
