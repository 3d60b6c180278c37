/*
 * Stores and reads user identities in MySQL tables through Dapper, using one IDbConnection that
 * the constructor opens if it is closed. An identity row links to an Organisation row, and to
 * roles through the IdentityRole table. A single-identity read joins the organisation, then fills
 * Roles with a second query. Create and Delete run their statements in one transaction, while the
 * other writes are single statements. Most of those single updates report FailNotFound when no row
 * was affected. Lockout state is an IsLocked flag plus a LockoutCount that callers raise, reset or
 * clear together.
 */
using System;
using System.Data;
using Dapper;
using Velvelin.Authentication.Data;
using System.Collections.Generic;
using System.Linq;

namespace Velvelin.Authentication.Data.MySql
{
    public class IdentityRepository : IIdentityRepository, IDisposable
    {

        /// <summary>
        /// Every query in this class runs on this connection; Dispose sets it to null without
        /// closing it.
        /// </summary>
        public IDbConnection DbConnection { get; private set; }

        public IdentityRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            // Only a Closed connection is opened; a connection in any other state is used as it
            // stands.
            if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
		}

        /// <summary>
        /// The new Id is set only when Status is Ok and left unset on any fail status. An empty
        /// roleIds list yields an identity with no roles. A null list throws at the foreach after
        /// the insert, and disposing the uncommitted transaction undoes that insert.
        /// </summary>
        public RepositoryCreateResult Create(string email, string passwordHash, string displayName, IList<Guid> roleIds, Guid organisationId)
        {

            var id = Guid.NewGuid();

            // The identity insert and all its role links share this transaction, so a failure on
            // any role rolls back the new identity as well; an insert that throws rolls it back
            // when it is disposed.
            using var transaction = DbConnection.BeginTransaction();

            // New identities start enabled, unlocked and with LockoutCount 0, with the two flags
            // passed as the integers 1 and 0.
            var createResult = DbConnection.Execute("INSERT `Identity` (Id, DisplayName, Email, PasswordHash, IsEnabled, IsLocked, LockoutCount, OrganisationId) VALUES (@id, @displayName, @email, @passwordHash, @isEnabled, @isLocked, @lockoutCount, @organisationId)", new { id, displayName, email, passwordHash, isEnabled = 1, isLocked = 0, lockoutCount = 0, organisationId }, transaction);

            if (createResult == 0)
            {
                transaction.Rollback();
                return new RepositoryCreateResult
                {
                    Status = RepositoryResultStatus.Fail
				};
            }

            foreach (var roleId in roleIds)
            {
                // Each role is checked inside the transaction before its link is inserted. With
                // roles [A, B] where B is missing, both the identity and the A link are rolled
                // back and FailNotFound is returned.
                var roleResult = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM `Role` WHERE `Id`=@id", new { id = roleId }, transaction);

                if (roleResult == 0)
                {
                    transaction.Rollback();
                    return new RepositoryCreateResult
                    {
                        Status = RepositoryResultStatus.FailNotFound,
	                    Message = "Specified role not found"
                    };
                }

                var roleAssignResult = DbConnection.Execute("INSERT `IdentityRole` (IdentityId, RoleId) VALUES (@identityId, @roleId)", new { identityId = id, roleId }, transaction);

                if (roleAssignResult == 0)
                {
                    transaction.Rollback();
                    return new RepositoryCreateResult
                    {
                        Status = RepositoryResultStatus.Fail
					};
                }
            }

            transaction.Commit();

            return new RepositoryCreateResult
            {
                Id = id,
                Status = RepositoryResultStatus.Ok,
            };
        }

        public IIdentity GetByEmail(string email)
        {
            // Dapper's default split starts the Organisation object at the join's second Id column
            // (o.Id). With no matching organisation, the LEFT JOIN still returns the identity row.
            var query = "SELECT * FROM `Identity` i LEFT JOIN `Organisation` o on o.Id = i.OrganisationId WHERE `Email` = @email";

            // FirstOrDefault takes the first row if several identities share the email, and gives
            // null when none match.
            var identity = DbConnection.Query<Identity, Organisation, Identity>(query, 
                (i, o) => 
                {
                    i.Organisation = o;
                    return i;
                }, new { email }).FirstOrDefault();

            // Roles come from a separate query and are loaded only for a found identity.
            if (identity != null) identity.Roles = GetRolesForIdentity(identity.Id);
            return identity;
        }

        public IIdentity GetById(Guid id)
        {
            // Uses the same join and mapping as GetByEmail, filtered on the identity's primary
            // key.
            var query = "SELECT * FROM `Identity` i LEFT JOIN `Organisation` o on o.Id = i.OrganisationId WHERE i.Id = @id";

            var identity = DbConnection.Query<Identity, Organisation, Identity>(query,
                (i, o) =>
                {
                    i.Organisation = o;
                    return i;
                }, new { id }).FirstOrDefault();

            if (identity != null) identity.Roles = GetRolesForIdentity(identity.Id);
            return identity;
        }

        public IIdentityAvatar GetAvatarById(Guid id)
        {
            // Reads only the display and avatar columns; the result is null when the id is
            // unknown.
            return DbConnection.Query<IdentityAvatar>("SELECT Id, DisplayName, AvatarContent, AvatarContentType FROM `Identity` WHERE `Id` = @id", new { id }).FirstOrDefault();
        }

        public List<IIdentityEntry> GetAll()
        {
            // Lists every identity with only these four columns, so hashes and lockout fields are
            // not loaded by this method.
            var query = "SELECT Id, DisplayName, AvatarContent, AvatarContentType FROM `Identity`";
            return DbConnection.Query<IdentityEntry>(query).Cast<IIdentityEntry>().ToList();
        }

        public RepositoryResult Delete(Guid id)
        {
            // Role links and password reset tokens are deleted first so no `IdentityRole` or
            // `PasswordResetToken` rows point to the removed identity; if the identity did not
            // exist, the rollback also undoes those first deletes.
            using (var transaction = DbConnection.BeginTransaction())
            {
                DbConnection.Execute("DELETE FROM `IdentityRole` WHERE `IdentityId` = @id", new { id }, transaction);
                DbConnection.Execute("DELETE FROM `PasswordResetToken` WHERE `IdentityId` = @id", new { id }, transaction);

                // Zero deleted identity rows means the id was unknown.
                var result = DbConnection.Execute("DELETE FROM `Identity` WHERE `Id` = @id", new { id }, transaction);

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

        public List<IIdentityEntry> GetAllUsersForOrganisation(Guid organisationId)
        {
            var query = "SELECT Id, DisplayName, AvatarContent, AvatarContentType FROM `Identity` WHERE `OrganisationId` = @organisationId";
            return DbConnection.Query<IdentityEntry>(query, new { organisationId }).Cast<IIdentityEntry>().ToList();
        }

        public string GetPasswordHashForUser(string email)
        {
            return DbConnection.Query<string>("SELECT `PasswordHash` FROM `Identity` WHERE `Email` = @email", new { email }).FirstOrDefault();
        }

        /// <summary>
        /// The count is raised by the update itself, so two calls at the same moment each add one.
        /// </summary>
        public RepositoryResult IncrementLockOutCount(Guid id)
        {
            // Reading int? turns a missing row into null, so FailNotFound is returned without any
            // update. A NULL LockoutCount in an existing row reads the same way.
            var currentCount = DbConnection.Query<int?>("SELECT `LockoutCount` FROM `Identity` WHERE `Id` = @id", new { id }).FirstOrDefault();

            if (currentCount.HasValue)
            {
                // Zero rows here, after the read found the row, is reported as Fail rather than
                // FailNotFound.
                if (DbConnection.Execute("UPDATE `Identity` SET `LockoutCount` = `LockoutCount` + 1 WHERE `Id` = @id", new { id }) == 0)
                {
	                return new RepositoryResult
	                {
		                Status = RepositoryResultStatus.Fail
	                };
                }
                return new RepositoryResult
                {
	                Status = RepositoryResultStatus.Ok
                };
            }
            return new RepositoryResult
            {
                Status = RepositoryResultStatus.FailNotFound
			};
        }

        /// <summary>
        /// Unlike the other single updates, an unknown id yields Fail here, because SetLockoutCount
        /// only returns a bool.
        /// </summary>
        public RepositoryResult ResetLockOutCount(Guid id)
        {
            if (!SetLockoutCount(id, 0))
            {
	            return new RepositoryResult
	            {
		            Status = RepositoryResultStatus.Fail
	            };
            }
            return new RepositoryResult
            {
	            Status = RepositoryResultStatus.Ok
            };
        }

        public RepositoryResult UpdateDisplayName(Guid id, string displayName)
        {
            var result = DbConnection.Execute("UPDATE `Identity` SET `DisplayName` = @displayName WHERE `Id` = @id", new { id, displayName });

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
            var result = DbConnection.Execute("UPDATE `Identity` SET `IsEnabled` = @isEnabled WHERE `Id` = @id", new { id, isEnabled });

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

        public RepositoryResult UpdateIsLocked(Guid id, bool isLockedOut)
        {
            var result = DbConnection.Execute("UPDATE `Identity` SET `IsLocked` = @isLockedOut WHERE `Id` = @id", new { id, isLockedOut });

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

        public RepositoryResult ResetLockedOut(Guid id)
        {
            // Clears the lock flag and the count in one statement, so the two cannot end up half
            // reset.
            var result = DbConnection.Execute("UPDATE `Identity` SET `IsLocked` = 0, `LockoutCount` = 0 WHERE `Id` = @id", new { id });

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

        public RepositoryResult UpdateAvatar(Guid id, byte[] avatarContent, string avatarContentType)
        {
            // The derived table x is needed because MySQL rejects a subquery that reads the table
            // being updated unless it is wrapped like this. The new revision is the row's current
            // AvatarRevision plus one, so 3 becomes 4. When the revision is NULL, MAX(...) + 1 is
            // also NULL, and COALESCE sets it to 0.
            var result = DbConnection.Execute("UPDATE `Identity` SET `AvatarContent` =  @avatarContent, `AvatarContentType` = @avatarContentType, `AvatarRevision` = \r\n     (SELECT COALESCE(MAX(`AvatarRevision`) + 1, 0) FROM \r\n        (SELECT `Id`, `AvatarRevision` FROM `Identity`) x \r\n        WHERE x.`Id` = @id) WHERE `Id` = @id", new { id, avatarContent, avatarContentType });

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

        public RepositoryResult UpdatePassword(Guid id, string passwordHash)
        {
            var result = DbConnection.Execute("UPDATE `Identity` SET `PasswordHash` = @passwordHash WHERE `Id` = @id", new { id, passwordHash });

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

        public bool IdentityExists(string email)
        {
            // Matches on email only; any count above zero, duplicates included, gives true.
            var result = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM `Identity` WHERE `Email` = @email", new { email });
            return result != 0;
        }

        public bool IdentityHasRole(Guid identityId, Guid roleId)
        {
            var result = DbConnection.ExecuteScalar<int>("SELECT COUNT(RoleId) AS ExistingCount FROM `IdentityRole` WHERE `IdentityId` = @IdentityId AND `RoleId` = @roleId", new { identityId, roleId });
            return result != 0;
        }

        /// <summary>
        /// The identity is checked before the role, so when both are missing the message names the
        /// identity.
        /// </summary>
        public RepositoryResult AssignRoleToIdentity(Guid identityId, Guid roleId)
        {
            if (!IdentityExists(identityId))
            {
                return new RepositoryResult
                {
                    Status = RepositoryResultStatus.FailNotFound,
	                Message = "Specified identity not found"
                };
            }

            if (!RoleExists(roleId))
            {
                return new RepositoryResult
                {
                    Status = RepositoryResultStatus.FailNotFound,
                    Message = "Specified role not found"
                };
            }

            var result = DbConnection.Execute("INSERT `IdentityRole` (IdentityId, RoleId) VALUES (@identityId, @roleId)", new { identityId, roleId });

            if (result == 0)
            {
	            return new RepositoryResult
	            {
		            Status = RepositoryResultStatus.Fail
	            };
            }

            return new RepositoryResult
            {
	            Status = RepositoryResultStatus.Ok
            };
        }

        public bool RemoveRoleFromIdentity(Guid identityId, Guid roleId)
        {
            // Returns false when no such link existed; nothing else is checked.
            var result = DbConnection.Execute("DELETE FROM `IdentityRole` WHERE `IdentityId`=@identityId AND `RoleId`=@roleId", new { identityId, roleId });
            return result != 0;
        }

        bool IdentityExists(Guid id)
        {
            // COUNT always returns exactly one row, so First always has a row to take.
            var result = DbConnection.Query<int>("SELECT COUNT(Id) AS ExistingCount FROM `Identity` WHERE `Id`=@id", new { id }).First();
            return result != 0;
        }

        bool RoleExists(Guid id)
        {
            var result = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM `Role` WHERE `Id`=@id", new { id });
            return result != 0;
        }

        bool SetLockoutCount(Guid id, int lockoutCount)
        {
            var result = DbConnection.Execute("UPDATE `Identity` SET `LockoutCount` = @lockoutCount WHERE `Id` = @id", new { lockoutCount, id });
            return result != 0;
        }

        IList<IRole> GetRolesForIdentity(Guid id)
        {
            // Roles come from this identity's IdentityRole links; no links gives an empty list.
            return DbConnection.Query<Role>("SELECT * FROM `Role` WHERE `Id` IN (SELECT `RoleId` FROM `IdentityRole` WHERE `IdentityId`=@id)", new { id }).Cast<IRole>().ToList();
        }

        public void Dispose()
        {
            // Only drops the reference; the connection is neither closed nor disposed here.
            DbConnection = null;
        }
    }
}
