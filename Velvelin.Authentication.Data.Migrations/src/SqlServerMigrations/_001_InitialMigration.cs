/*
 * Builds the first SQL Server authentication schema in dbo and seeds it. Up creates the
 * Organisation, Identity, Role, IdentityRole and PasswordResetToken tables with UNIQUEIDENTIFIER
 * ids, then inserts three roles, an administration organisation, an administrator identity and
 * that identity's link to the system-administrator role. Each step runs on the caller's
 * transaction and only if the one before reported Success, so Up returns the first failed result
 * or the result of the last insert. The two Guid fields carry the generated ids between the
 * seeding steps. Down drops the tables, children before parents.
 */
using System;
using System.Data;
using Dapper;
using MigrationManager;
using Velvelin.Authentication.Data.Migrations.Common;

namespace Velvelin.Authentication.Data.Migrations.SqlServerMigrations
{
    public class _001_InitialMigration : SqlServerMigration 
    {
        /// <summary>
        /// Generated once per instance and shared by InsertDefaultAdminUser and
        /// InsertDefaultAdminUserRole, so the user row and its role link carry the same id; each
        /// new instance gets a different id.
        /// </summary>
        private Guid _adminUserId = Guid.NewGuid();
        /// <summary>
        /// InsertDefaultAdminOrganisation and InsertDefaultAdminUser must use the same value, or
        /// the user insert breaks FK_Identity_ToOrganisation.
        /// </summary>
        private Guid _adminOrganisationId = Guid.NewGuid();

        public override MigrationResult Up(IDbTransaction transaction)
        {
            // The order follows the foreign keys: Organisation before Identity, Identity and Role
            // before IdentityRole and PasswordResetToken; likewise the organisation row is
            // inserted before the user, and the user before its role link.
            var result = CreateOrganisationTable(transaction);
            if (result.Success)
            {
                result = CreateIdentityTable(transaction);
                if (result.Success)
                {
                    result = CreateRoleTable(transaction);
                    if (result.Success)
                    {
                        result = CreateIdentityRoleTable(transaction);
                        if (result.Success)
                        {
                            result = CreatePasswordResetTokenTable(transaction);
                            if (result.Success)
                            {
                                result = InsertDefaultRoles(transaction);
                                if (result.Success)
                                {
                                    result = InsertDefaultAdminOrganisation(transaction);
                                    if (result.Success)
                                    {
                                        result = InsertDefaultAdminUser(transaction);
                                        if (result.Success)
                                        {
                                            result = InsertDefaultAdminUserRole(transaction);
                                        }
                                    }                                   
                                }                             
                            }                           
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Referencing tables are dropped before the ones they point at, with Organisation last
        /// because Identity references it. A failing DROP throws from Execute, so the success
        /// result is returned only after all five drops.
        /// </summary>
        public override MigrationResult Down(IDbTransaction transaction)
        {
            transaction.Connection.Execute(
                @"DROP TABLE [dbo].[PasswordResetToken]", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE [dbo].[IdentityRole]", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE [dbo].[Identity]", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE [dbo].[Role]", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE [dbo].[Organisation]", transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateOrganisationTable(IDbTransaction transaction)
        {
            // UNIQUEIDENTIFIER stores the Guid natively; the unnamed clustered primary key gets a
            // name generated by SQL Server and orders the rows by Id.
            string sql = "CREATE TABLE [dbo].[Organisation] ( " +  
                "[Id] UNIQUEIDENTIFIER NOT NULL, " +
                "[DisplayName] NVARCHAR(100) NOT NULL, " +
                "[IsEnabled] BIT NOT NULL, " +
                "PRIMARY KEY CLUSTERED([Id] ASC) " +
            "); ";

            // Success is returned whenever Execute returns; database errors surface as exceptions
            // rather than as a failed MigrationResult.
            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateIdentityTable(IDbTransaction transaction)
        {
            // IDENTITY is a reserved word in T-SQL, so the brackets around the table name are
            // required. The inline Email index is not unique, so two identities can share an
            // address; the avatar is nullable VARBINARY(MAX).
            string sql = "CREATE TABLE [dbo].[Identity] ( " +
                "[Id] UNIQUEIDENTIFIER NOT NULL, " +
                "[Email] NVARCHAR(254) NOT NULL, " +
                "[PasswordHash] NVARCHAR(100) NOT NULL, " +
                "[DisplayName] NVARCHAR(100) NOT NULL, " +
                "[IsEnabled] BIT NOT NULL, " +
                "[IsLocked] BIT NOT NULL, " +
                "[LockoutCount] INT NOT NULL, " +
                "[OrganisationId] UNIQUEIDENTIFIER NOT NULL, " +
                "[AvatarContent] VARBINARY(MAX) NULL, " +
                "[AvatarContentType] NVARCHAR(100) NULL, " +
                "PRIMARY KEY CLUSTERED([Id] ASC), " +
                "INDEX [IDX_Identity_Email] ([Email] ASC), " +
                "CONSTRAINT [FK_Identity_ToOrganisation] FOREIGN KEY([OrganisationId]) REFERENCES [dbo].[Organisation] ([Id]) " +
            "); ";
            
            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateRoleTable(IDbTransaction transaction)
        {
            string sql = "CREATE TABLE [dbo].[Role] ( " +
                "[Id]  UNIQUEIDENTIFIER NOT NULL, " +
                "[Name] NVARCHAR(100) NOT NULL, " +              
                "PRIMARY KEY CLUSTERED([Id] ASC) " +
            ");";

            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateIdentityRoleTable(IDbTransaction transaction)
        {
            // With no primary key or unique constraint, the same identity and role pair can be
            // stored more than once.
            string sql = "CREATE TABLE [dbo].[IdentityRole]( " +
                "[IdentityId] UNIQUEIDENTIFIER NOT NULL,  " +
                "[RoleId] UNIQUEIDENTIFIER NOT NULL,  " +
                "CONSTRAINT [FK_IdentityRole_ToIdentity] FOREIGN KEY([IdentityId]) REFERENCES [dbo].[Identity] ([Id]), " +
                "CONSTRAINT [FK_IdentityRole_ToRole] FOREIGN KEY([RoleId]) REFERENCES [dbo].[Role] ([Id]) " +
            ");";

            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreatePasswordResetTokenTable(IDbTransaction transaction)
        {
            // One identity can have several token rows, since no key limits them.
            string sql = "CREATE TABLE [dbo].[PasswordResetToken]( " +
                "[identityId] UNIQUEIDENTIFIER NOT NULL,  " +
                "[token] UNIQUEIDENTIFIER NOT NULL,  " +
                "CONSTRAINT [FK_PasswordResetToken_ToIdentity] FOREIGN KEY([IdentityId]) REFERENCES [dbo].[Identity] ([Id]) " +
            ");";

            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult InsertDefaultRoles(IDbTransaction transaction)
        {
            // The role ids come from MigrationData, the same source InsertDefaultAdminUserRole
            // uses for SystemAdminRoleId, so the administrator's link matches a row inserted here.
            var rolesToInsert = new[] 
            {
                new { Id = MigrationData.UserRoleId, Name = "User" },
                new { Id = MigrationData.AdminRoleId, Name = "Administrator" },
                new { Id = MigrationData.SystemAdminRoleId, Name = "System Administrator" }
            };

            foreach (var role in rolesToInsert) 
            {
                string sql = "INSERT [dbo].[Role] (Id, Name) VALUES (@id, @name);";

                // Execute returns the number of affected rows. Any count other than 1 ends the
                // loop and is passed to BuildResult, leaving later roles uninserted; if the first
                // insert reports 0, no role is written.
                int rowsReturned = transaction.Connection.Execute(sql, role, transaction);

                if (rowsReturned != 1)
                {
                    return BuildResult(rowsReturned, nameof(InsertDefaultRoles));
                }
            }

            return new MigrationResult(true, "");
        }
        
        private MigrationResult InsertDefaultAdminOrganisation(IDbTransaction transaction)
        {
            // IsEnabled is the literal 1; only the id and display name are parameters.
            string sql = "INSERT [dbo].[Organisation] (Id, DisplayName, IsEnabled) VALUES (@id, @displayName, 1);";

            int rowsReturned = transaction.Connection.Execute(sql, new { Id = _adminOrganisationId, DisplayName = "Administration" }, transaction);

            return BuildResult(rowsReturned, nameof(InsertDefaultAdminOrganisation));
        }
                
        private MigrationResult InsertDefaultAdminUser(IDbTransaction transaction)
        {
            // IsEnabled 1, IsLocked 0 and LockoutCount 0 are literals, so the seeded administrator
            // starts enabled and unlocked with a lockout count of zero.
            string sql =
                "INSERT [dbo].[Identity] (Id, DisplayName, Email, PasswordHash, IsEnabled, IsLocked, LockoutCount, OrganisationId, AvatarContent, AvatarContentType) " +
                "VALUES (@id, @displayName, @email, @passwordHash, 1, 0, 0, @organisationId, @avatarContent, @avatarContentType)";

            // Only the hash string is stored; the avatar bytes come from MigrationData and are
            // labelled as PNG.
            int rowsReturned = transaction.Connection.Execute(sql, 
                new { 
                    Id = _adminUserId, 
                    DisplayName = "Administrator", 
                    Email = "admin@auth.web", 
                    PasswordHash = "$2a$12$dR.XutqsTyMcwdjPKBOMD.DqDh5ArI.RCiPrmYc4lvi6m4ojkJzpy",
                    OrganisationId =_adminOrganisationId,
                    AvatarContent = MigrationData.GetAdminAvatar(),
                    AvatarContentType = "image/png"
                }, transaction);
            return BuildResult(rowsReturned, nameof(InsertDefaultAdminUser));
        }

        private MigrationResult InsertDefaultAdminUserRole(IDbTransaction transaction)
        {
            string sql = "INSERT [dbo].[IdentityRole] (IdentityId, RoleId) VALUES (@identityId, @roleId);";

            // Uses the same _adminUserId as the identity insert above, linking that user to the
            // system-administrator role.
            int rowsReturned = transaction.Connection.Execute(sql, new { IdentityId = _adminUserId, RoleId = MigrationData.SystemAdminRoleId}, transaction);

            return BuildResult(rowsReturned, nameof(InsertDefaultAdminUserRole));
        }
    }
}
