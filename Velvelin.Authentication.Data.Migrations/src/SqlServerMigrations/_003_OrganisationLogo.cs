using System.Data;
using Dapper;
using MigrationManager;

namespace Velvelin.Authentication.Data.Migrations.SqlServerMigrations
{
    public class _003_OrganisationLogo : SqlServerMigration 
    {
        public override MigrationResult Up(IDbTransaction transaction)
        {
            return AddLogoToOrganisation(transaction);
        }

        /// <summary>
        /// The default of LogoRevision is a named constraint, so it is dropped before its column;
        /// each column is dropped in the order it was added.
        /// </summary>
        public override MigrationResult Down(IDbTransaction transaction)
        {
            transaction.Connection.Execute(@"ALTER TABLE [dbo].[Organisation] DROP COLUMN [LogoContent];", transaction: transaction);
            transaction.Connection.Execute(@"ALTER TABLE [dbo].[Organisation] DROP COLUMN [LogoContentType];", transaction: transaction);
            transaction.Connection.Execute(@"ALTER TABLE [dbo].[Organisation] DROP CONSTRAINT [DF_Organisation_LogoRevision];", transaction: transaction);
            transaction.Connection.Execute(@"ALTER TABLE [dbo].[Organisation] DROP COLUMN [LogoRevision];", transaction: transaction);
            return new MigrationResult(true, "");
        }

        private MigrationResult AddLogoToOrganisation(IDbTransaction transaction)
        {
            // LogoRevision needs DEFAULT 0 so that existing organisations get a value.
            string sql = @"ALTER TABLE [dbo].[Organisation] ADD [LogoContent] VARBINARY(MAX) NULL;" +
                @"ALTER TABLE [dbo].[Organisation] ADD [LogoContentType] NVARCHAR(100) NULL;" +
                @"ALTER TABLE [dbo].[Organisation] ADD [LogoRevision] INT NOT NULL CONSTRAINT [DF_Organisation_LogoRevision] DEFAULT 0;";
            transaction.Connection.Execute(sql, transaction: transaction);
            return new MigrationResult(true, "");
        }
    }
}
