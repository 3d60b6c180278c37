/*
 * Adds logo content, content type and revision columns to the MySQL Organisation table in one
 * ALTER statement. Down removes them again with three separate drops in the same transaction.
 */
using System.Data;
using Dapper;
using MigrationManager;

namespace Velvelin.Authentication.Data.Migrations.MySqlMigrations
{
    public class _003_OrganisationLogo : MySqlMigration 
    {
        public override MigrationResult Up(IDbTransaction transaction)
        {
            return AddLogoToOrganisation(transaction);
        }

        public override MigrationResult Down(IDbTransaction transaction)
        {
            transaction.Connection.Execute(@"ALTER TABLE `Organisation` DROP COLUMN `LogoContent`;", transaction: transaction);
            transaction.Connection.Execute(@"ALTER TABLE `Organisation` DROP COLUMN `LogoContentType`;", transaction: transaction);
            transaction.Connection.Execute(@"ALTER TABLE `Organisation` DROP COLUMN `LogoRevision`;", transaction: transaction);
            return new MigrationResult(true, "");
        }

        private MigrationResult AddLogoToOrganisation(IDbTransaction transaction)
        {
            // LogoContentType has no NOT NULL, so MySQL makes it nullable like LogoContent;
            // LogoRevision is NOT NULL, and DEFAULT 0 fills it for existing organisations.
            string sql = @"ALTER TABLE `Organisation` ADD COLUMN `LogoContent` MEDIUMBLOB NULL, ADD COLUMN `LogoContentType` NVARCHAR(100), ADD COLUMN `LogoRevision` INT NOT NULL DEFAULT 0;";
            transaction.Connection.Execute(sql, transaction: transaction);
            return new MigrationResult(true, "");
        }
    }
}
