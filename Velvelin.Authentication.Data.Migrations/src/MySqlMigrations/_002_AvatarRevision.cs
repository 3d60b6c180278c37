/*
 * Adds an integer AvatarRevision column to the MySQL Identity table in Up and drops it in Down;
 * both run on the caller's transaction and report success once Execute returns.
 */
using System.Data;
using Dapper;
using MigrationManager;

namespace Velvelin.Authentication.Data.Migrations.MySqlMigrations
{
    public class _002_AvatarRevision : MySqlMigration 
    {
        public override MigrationResult Up(IDbTransaction transaction)
        {
            return AddAvatarRevisionToIdentity(transaction);
        }

        public override MigrationResult Down(IDbTransaction transaction)
        {
            transaction.Connection.Execute(@"ALTER TABLE `Identity` DROP COLUMN `AvatarRevision`;", transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult AddAvatarRevisionToIdentity(IDbTransaction transaction)
        {
            // The NOT NULL column needs DEFAULT 0 so that existing Identity rows get a value when
            // it is added.
            string sql = @" ALTER TABLE `Identity` ADD COLUMN `AvatarRevision` INT NOT NULL DEFAULT 0;";
               
            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }
    }
}
