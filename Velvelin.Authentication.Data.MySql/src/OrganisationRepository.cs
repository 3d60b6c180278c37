/*
 * Reads and writes `Organisation` rows with Dapper on the one connection given to the constructor.
 * Each method runs its own SQL, and Delete is the only one that wraps several statements in a
 * transaction. Reads return null through FirstOrDefault when no row matches the id or name. Writes
 * report through a status: Create gives Fail when no row was inserted, and Delete and the updates
 * give FailNotFound when no row matched the id. Delete also removes every identity in the
 * organisation, with their role links and reset tokens.
 */
using Dapper;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data.MySql
{
    /// <summary>
    /// Repository for `Organisation` rows; it opens the passed connection if closed and otherwise
    /// leaves it as it is.
    /// </summary>
    public class OrganisationRepository : IOrganisationRepository
    {
        /// <summary>
        /// Every method runs its SQL on this connection, and nothing in this class closes it.
        /// </summary>
        public IDbConnection DbConnection { get; private set; }

        public OrganisationRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            // The connection must be open for Delete's BeginTransaction to work, and this opening
            // is the only place that makes sure of it.
            if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
        }

        /// <summary>
        /// Unlike identities, the caller supplies the organisation id; new organisations always
        /// start enabled.
        /// </summary>
        public RepositoryCreateResult Create(Guid id, string displayName)
        {
            var result = DbConnection.Execute("INSERT `Organisation` (Id, DisplayName, IsEnabled) VALUES (@id, @displayName, @isEnabled)", new { id, displayName, isEnabled = 1 });

            // Execute returns the count of affected rows, so a successful single-row insert gives
            // 1 and anything else gives 0.
            if (result == 0)
            {
	            return new RepositoryCreateResult
	            {
		            Status = RepositoryResultStatus.Fail
	            };
            }

            // The returned Id is the caller's own id, not one the database made.
            return new RepositoryCreateResult
            {
                Id = id,
                Status = RepositoryResultStatus.Ok,
            };
        }

        public IOrganisation GetById(Guid id)
        {
            // Returns null when no organisation has this id.
            return DbConnection.Query<Organisation>("SELECT * FROM `Organisation` WHERE `Id` = @id", new { id }).FirstOrDefault();
        }

        public IList<IOrganisation> GetAll()
        {
            // An empty table gives an empty list rather than null.
            return DbConnection.Query<Organisation>("SELECT * FROM `Organisation`").Cast<IOrganisation>().ToList();
        }

        public RepositoryResult Delete(Guid id)
        {
            // Deletes in child-to-parent order: role links and password reset tokens, then the
            // organisation's identities, then the organisation. If the organisation row is
            // missing, the rollback undoes the earlier deletes.
            using (var transaction = DbConnection.BeginTransaction())
            {
                DbConnection.Execute("DELETE FROM `IdentityRole` WHERE `IdentityId` IN (SELECT `Id` FROM `Identity` WHERE `OrganisationId` = @id)", new { id }, transaction);
                DbConnection.Execute("DELETE FROM `PasswordResetToken` WHERE `IdentityId` IN (SELECT `Id` FROM `Identity` WHERE `OrganisationId` = @id)", new { id }, transaction);
                // Every user of the organisation is removed along with it, so they can no longer
                // be loaded through the identity repository.
                DbConnection.Execute("DELETE FROM `Identity` WHERE `OrganisationId` = @id", new { id }, transaction);

                var result = DbConnection.Execute("DELETE FROM `Organisation` WHERE `Id` = @id", new { id }, transaction);

                if (result != 0)
                {
                    transaction.Commit();
                    return new RepositoryResult
                    {
                        Status = RepositoryResultStatus.Ok
                    };
                }

                transaction.Rollback();
                return new RepositoryResult
                {
                    Status = RepositoryResultStatus.FailNotFound
                };
            }
        }

        public IOrganisation GetByName(string displayName)
        {
            // Only the first match is returned when several organisations share a display name.
            return DbConnection.Query<Organisation>("SELECT * FROM `Organisation` WHERE `DisplayName` = @displayName", new { displayName }).FirstOrDefault();
        }

        public IOrganisationLogo GetLogoById(Guid id)
        {
            // Only the id, name and logo columns are read, so IsEnabled and LogoRevision stay at
            // their defaults in the result. A missing id gives null.
            return DbConnection.Query<OrganisationLogo>("SELECT Id, DisplayName, LogoContent, LogoContentType FROM `Organisation` WHERE `Id` = @id", new { id }).FirstOrDefault();
        }

        public RepositoryResult UpdateDisplayName(Guid id, string displayName)
        {
            // A zero count means no row has this id, and it is reported as FailNotFound.
            var result = DbConnection.Execute("UPDATE `Organisation` SET `DisplayName` = @displayName WHERE `Id` = @id", new { id, displayName });

            if (result == 0)
            {
                return new RepositoryResult
                {
                    Status = RepositoryResultStatus.FailNotFound
                };
            }

            return new RepositoryResult
            {
                Status = RepositoryResultStatus.Ok
            };
        }

        public RepositoryResult UpdateIsEnabled(Guid id, bool isEnabled)
        {
            var result = DbConnection.Execute("UPDATE `Organisation` SET `IsEnabled` = @isEnabled WHERE `Id` = @id", new { id, isEnabled });

            if (result == 0)
            {
                return new RepositoryResult
                {
                    Status = RepositoryResultStatus.FailNotFound
                };
            }

            return new RepositoryResult
            {
                Status = RepositoryResultStatus.Ok
            };
        }

        public RepositoryResult UpdateLogo(Guid id, byte[] logoContent, string logoContentType)
        {
            // Same revision rule as identity avatars: a NULL revision becomes 0 and otherwise goes
            // up by one. The derived table `x` lets MySQL read the table it is updating.
            var result = DbConnection.Execute("UPDATE `Organisation` SET `LogoContent` =  @logoContent, `LogoContentType` = @logoContentType, `LogoRevision` = \r\n     (SELECT COALESCE(MAX(`LogoRevision`) + 1, 0) FROM \r\n        (SELECT `Id`, `LogoRevision` FROM `Organisation`) x \r\n        WHERE x.`Id` = @id) WHERE `Id` = @id", new { id, logoContent, logoContentType });

            // For an unknown id, the subquery gives NULL and COALESCE turns it into 0, but the
            // outer WHERE matches no row. The count is therefore 0, and the result is FailNotFound
            // with nothing written. For a known id at revision 2, the new revision is 3.
            if (result == 0)
            {
                return new RepositoryResult
                {
                    Status = RepositoryResultStatus.FailNotFound
                };
            }

            return new RepositoryResult
            {
                Status = RepositoryResultStatus.Ok
            };
        }
    }
}
