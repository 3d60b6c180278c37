/*
 * Builds the first MySQL authentication schema and seeds it. Up creates the Organisation,
 * Identity, Role, IdentityRole and PasswordResetToken tables, then inserts three roles, an
 * administration organisation, an administrator identity and that identity's link to the
 * system-administrator role. Every step runs on the caller's transaction, and each runs only if
 * the step before reported Success, so Up returns either the first failed result or the result of
 * the last insert. The two Guid fields carry the generated organisation and user ids between the
 * seeding steps so that the foreign keys line up. Down drops the five tables, children before
 * parents.
 */
using System.Data;
using Dapper;
using MigrationManager;
using Velvelin.Authentication.Data.Migrations.Common;
using System;

namespace Velvelin.Authentication.Data.Migrations.MySqlMigrations
{
    public class _001_InitialMigration : MySqlMigration
    {
        /// <summary>
        /// Generated once per migration instance and used by both InsertDefaultAdminUser and
        /// InsertDefaultAdminUserRole, so the identity row and its role link share one id; each new
        /// instance gets a different id.
        /// </summary>
        private Guid _adminUserId = Guid.NewGuid();
        /// <summary>
        /// InsertDefaultAdminOrganisation and InsertDefaultAdminUser must both use this value, or
        /// the user insert breaks FK_Identity_ToOrganisation.
        /// </summary>
        private Guid _adminOrganisationId = Guid.NewGuid();

        public override MigrationResult Up(IDbTransaction transaction)
        {
            // The order follows the foreign keys: Organisation before Identity, Identity and Role
            // before IdentityRole and PasswordResetToken, and seeding only once all tables exist,
            // with the organisation row before the user and the user before its role link.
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
        /// Tables holding foreign keys are dropped before the tables they reference, and
        /// Organisation goes last because Identity points at it. A DROP that fails throws out of
        /// Execute, so the success result is reached only after all five drops.
        /// </summary>
        public override MigrationResult Down(IDbTransaction transaction)
        {
            transaction.Connection.Execute(
                @"DROP TABLE `PasswordResetToken`", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE `IdentityRole`", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE `Identity`", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE `Role`", transaction: transaction);

            transaction.Connection.Execute(
                @"DROP TABLE `Organisation`", transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateOrganisationTable(IDbTransaction transaction)
        {
            // The ids are CHAR(36), the length of a Guid written as text with hyphens.
            string sql = "CREATE TABLE `Organisation` ( " +  
                "`Id` CHAR(36) NOT NULL, " +
                "`DisplayName` NVARCHAR(100) NOT NULL, " +
                "`IsEnabled` BIT NOT NULL, " +
                "PRIMARY KEY (`Id` ASC) " +
            ");";

            // The result is success whenever Execute returns; a database error comes out as an
            // exception, not as a failed MigrationResult.
            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateIdentityTable(IDbTransaction transaction)
        {
            // The Email index is not unique, so it speeds lookups but does not stop two identities
            // from sharing an address; the avatar columns are nullable, so an identity can have no
            // picture.
            string sql = "CREATE TABLE `Identity` ( " +
                "`Id` CHAR(36) NOT NULL, " +
                "`Email` NVARCHAR(254) NOT NULL, " +
                "`PasswordHash` NVARCHAR(100) NOT NULL, " +
                "`DisplayName` NVARCHAR(100) NOT NULL, " +
                "`IsEnabled` BIT NOT NULL, " +
                "`IsLocked` BIT NOT NULL, " +
                "`LockoutCount` INT NOT NULL, " +
                "`OrganisationId` CHAR(36) NOT NULL, " +
                "`AvatarContent` MEDIUMBLOB NULL, " +
                "`AvatarContentType` NVARCHAR(100) NULL, " +
                "PRIMARY KEY (`Id` ASC), " +
                "INDEX `IDX_Identity_Email` (`Email` ASC), " +
                "CONSTRAINT `FK_Identity_ToOrganisation` FOREIGN KEY(`OrganisationId`) REFERENCES `Organisation` (`Id`) " +
            "); ";
            
            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateRoleTable(IDbTransaction transaction)
        {
            string sql = "CREATE TABLE `Role` ( " +
                "`Id`  CHAR(36) NOT NULL, " +
                "`Name` NVARCHAR(100) NOT NULL, " +              
                "PRIMARY KEY (`Id` ASC) " +
            ");";

            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreateIdentityRoleTable(IDbTransaction transaction)
        {
            // IdentityRole has no primary key or unique constraint, so the same identity and role
            // pair can be stored more than once.
            string sql = "CREATE TABLE `IdentityRole`( " +
                "`IdentityId` CHAR(36) NOT NULL,  " +
                "`RoleId` CHAR(36) NOT NULL,  " +
                "CONSTRAINT `FK_IdentityRole_ToIdentity` FOREIGN KEY(`IdentityId`) REFERENCES `Identity` (`Id`), " +
                "CONSTRAINT `FK_IdentityRole_ToRole` FOREIGN KEY(`RoleId`) REFERENCES `Role` (`Id`) " +
            ");";

            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult CreatePasswordResetTokenTable(IDbTransaction transaction)
        {
            // Each row ties a token to one identity; with no key here, one identity can have
            // several token rows.
            string sql = "CREATE TABLE `PasswordResetToken`( " +
                "`identityId` CHAR(36) NOT NULL,  " +
                "`token` CHAR(36) NOT NULL,  " +
                "CONSTRAINT `FK_PasswordResetToken_ToIdentity` FOREIGN KEY(`IdentityId`) REFERENCES `Identity` (`Id`) " +
            ");";

            transaction.Connection.Execute(sql, transaction: transaction);

            return new MigrationResult(true, "");
        }

        private MigrationResult InsertDefaultRoles(IDbTransaction transaction)
        {
            // The role ids come from MigrationData, the same source InsertDefaultAdminUserRole
            // uses for SystemAdminRoleId, so the administrator's role link matches a row inserted
            // here.
            var rolesToInsert = new[] 
            {
                new { Id = MigrationData.UserRoleId, Name = "User" },
                new { Id = MigrationData.AdminRoleId, Name = "Administrator" },
                new { Id = MigrationData.SystemAdminRoleId, Name = "System Administrator" }
            };

            foreach (var role in rolesToInsert) 
            {
                string sql = "INSERT `Role` (Id, Name) VALUES (@id, @name)";

                // Execute returns the number of affected rows. Any count other than 1 stops the
                // loop and is passed to BuildResult, and later roles are not inserted; for
                // example, if the second insert reports 0, only User is written.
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
            // IsEnabled is the literal 1; only the id and display name come from the parameter
            // object.
            string sql = "INSERT `Organisation` (Id, DisplayName, IsEnabled) VALUES (@id, @displayName, 1)";

            int rowsReturned = transaction.Connection.Execute(sql, new { Id = _adminOrganisationId, DisplayName = "Administration" }, transaction);

            return BuildResult(rowsReturned, nameof(InsertDefaultAdminOrganisation));
        }
                
        private MigrationResult InsertDefaultAdminUser(IDbTransaction transaction)
        {
            // IsEnabled 1, IsLocked 0 and LockoutCount 0 are literals, so the seeded administrator
            // starts enabled and unlocked with a lockout count of zero.
            string sql =
                "INSERT `Identity` (Id, DisplayName, Email, PasswordHash, IsEnabled, IsLocked, LockoutCount, OrganisationId, AvatarContent, AvatarContentType) " +
                "VALUES (@id, @displayName, @email, @passwordHash, 1, 0, 0, @organisationId, @avatarContent, @avatarContentType)";

            // Only the hash string is stored, never a plain password; the avatar bytes come from
            // MigrationData and are labelled as PNG.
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
            string sql = "INSERT `IdentityRole` (IdentityId, RoleId) VALUES (@identityId, @roleId)";

            // Links the administrator inserted above, through the same _adminUserId, to the
            // system-administrator role.
            int rowsReturned = transaction.Connection.Execute(sql, new { IdentityId = _adminUserId, RoleId = MigrationData.SystemAdminRoleId}, transaction);

            return BuildResult(rowsReturned, nameof(InsertDefaultAdminUserRole));
        }
    }
}
