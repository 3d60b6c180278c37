using System.Data;
using Dapper;
using MigrationManager;

namespace Velvelin.Authentication.Data.Migrations.SqlServerMigrations
{
    public class _002_AvatarRevision : SqlServerMigration 
    {
        public override MigrationResult Up(IDbTransaction transaction)
        {
            return AddAvatarRevisionToIdentity(transaction);
        }

        /// <summary>
        /// The default of AvatarRevision is a named constraint, so it is dropped before its column.
        /// Dropping the column discards all revision values; running Up again starts every row at
        /// 0.
        /// </summary>
        public override MigrationResult Down(IDbTransaction transaction)
        {
            transaction.Connection.Execute(@"ALTER TABLE  [dbo].[Identity] DROP CONSTRAINT [DF_Identity_AvatarRevision];", transaction: transaction);
            transaction.Connection.Execute(@"ALTER TABLE  [dbo].[Identity] DROP COLUMN [AvatarRevision];", transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult AddAvatarRevisionToIdentity(IDbTransaction transaction)
        {
            // The NOT NULL column needs DEFAULT 0 so that existing Identity rows get a value when
            // it is added; the constraint is named so that Down can drop it.
            string sql = @" ALTER TABLE  [dbo].[Identity] ADD [AvatarRevision] INT NOT NULL CONSTRAINT [DF_Identity_AvatarRevision] DEFAULT 0;";
                
            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }
    }
}
