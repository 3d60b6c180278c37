/*
 * Stores and reads identities, their role assignments and their lockout and avatar fields in SQL
 * Server tables through Dapper, all over one IDbConnection that the constructor opens if it is
 * closed. Create and Delete run several statements in one transaction on that connection, so an
 * identity and its dependent rows are written or removed together. The other methods each run
 * single statements without a transaction. Reads by email or id fetch the identity joined to its
 * organisation, then load its roles with a second query through GetRolesForIdentity. Update
 * methods turn an affected row count of zero into RecordNotFound.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication.Data.SqlServer
{
    public class IdentityRepository : IIdentityRepository, IDisposable
    {
        /// <summary>
        /// Shared by every method. It is set by the constructor and cleared to null by Dispose,
        /// after which calls on this instance fail.
        /// </summary>
        public IDbConnection DbConnection { get; private set; }

        /// <summary>
        /// The connection is stored before its State is read, so a null argument throws at that
        /// read. Only a Closed connection is opened; any other state is kept as given.
        /// </summary>
        public IdentityRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            if (dbConnection.State == ConnectionState.Closed)
                dbConnection.Open();
        }

        /// <summary>
        /// Inserts the identity as enabled and unlocked with a lockout count of zero, then links
        /// each role in roleIds in order, all in one transaction. The first role id missing from
        /// Role rolls back everything, including the identity row, and returns RecordNotFound. For
        /// example, with roles A then B where B is missing, A's IdentityRole row is undone too. An
        /// empty list commits the identity with no roles, and a null list throws in the foreach. Id
        /// is set only on success.
        /// </summary>
        public RepositoryCreateResult Create(string email, string passwordHash, string displayName, IList<Guid> roleIds, Guid organisationId)
        {
            // The id is generated here rather than by the database, so the IdentityRole inserts in
            // the same transaction can use it.
            Guid newIdentityId = Guid.NewGuid();

            using (IDbTransaction transaction = DbConnection.BeginTransaction())
            {
                // Each statement passes the transaction, as ADO.NET requires for commands on a
                // connection with a pending local transaction.
                int result = DbConnection.Execute("INSERT [Identity] (Id, DisplayName, Email, PasswordHash, IsEnabled, IsLocked, LockoutCount, OrganisationId) VALUES (@id, @displayName, @email, @passwordHash, @isEnabled, @isLocked, @lockoutCount, @organisationId)", new { id = newIdentityId, displayName = displayName, email = email, passwordHash = passwordHash, isEnabled = 1, isLocked = 0, lockoutCount = 0, organisationId = organisationId }, transaction);
                if (result != 0)
                {
                    foreach (Guid roleId in roleIds)
                    {
                        // Role existence is checked inside the same transaction before each link
                        // is written.
                        int existing = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM [Role] WHERE [Id]=@id", new { id = roleId }, transaction);
                        if (existing == 0)
                        {
                            transaction.Rollback();
                            return new RepositoryCreateResult { Status = RepositoryResultStatus.RecordNotFound, Message = "Specified role not found" };
                        }

                        result = DbConnection.Execute("INSERT [IdentityRole] (IdentityId, RoleId) VALUES (@identityId, @roleId)", new { identityId = newIdentityId, roleId = roleId }, transaction);
                        if (result == 0)
                        {
                            transaction.Rollback();
                            return new RepositoryCreateResult { Status = RepositoryResultStatus.InternalError };
                        }
                    }

                    transaction.Commit();
                    return new RepositoryCreateResult { Id = newIdentityId, Status = RepositoryResultStatus.Ok };
                }

                // Reached only when the identity insert reported zero rows.
                transaction.Rollback();
                return new RepositoryCreateResult { Status = RepositoryResultStatus.InternalError };
            }
        }


        /// <summary>
        /// Returns null when no identity has this email; if several match, the first row wins.
        /// Dapper splits each joined row into an Identity and an Organisation, and the lambda
        /// attaches the organisation to the identity. Roles come from a separate query, run only
        /// for a found identity.
        /// </summary>
        public IIdentity GetByEmail(string email)
        {
            string sql = "SELECT * FROM [Identity] i LEFT JOIN [Organisation] o on o.Id = i.OrganisationId WHERE [Email] = @email";

            Identity identity = DbConnection.Query<Identity, Organisation, Identity>(sql, (i, o) => { i.Organisation = o; return i; }, new { email }).FirstOrDefault();
            if (identity != null)
                identity.Roles = GetRolesForIdentity(identity.Id);
            return identity;
        }

        /// <summary>
        /// Same shape as GetByEmail but keyed on the id, written as i.Id because the joined
        /// Organisation table also has an Id column.
        /// </summary>
        public IIdentity GetById(Guid id)
        {
            string sql = "SELECT * FROM [Identity] i LEFT JOIN [Organisation] o on o.Id = i.OrganisationId WHERE i.Id = @id";

            Identity identity = DbConnection.Query<Identity, Organisation, Identity>(sql, (i, o) => { i.Organisation = o; return i; }, new { id = id }).FirstOrDefault();
            if (identity != null)
                identity.Roles = GetRolesForIdentity(identity.Id);
            return identity;
        }

        /// <summary>
        /// Reads every Identity column for one row and lets Dapper fill the IdentityAvatar
        /// properties whose names match. Returns null when the id is unknown.
        /// </summary>
        public IIdentityAvatar GetAvatarById(Guid id)
        {
            string sql = "SELECT * FROM [Identity] i WHERE i.Id = @id";
            return DbConnection.Query<IdentityAvatar>(sql, new { id = id }).FirstOrDefault();
        }

        /// <summary>
        /// Lists every identity with only the id, display name and avatar columns, so the entries
        /// carry no password hash or lockout data.
        /// </summary>
        public List<IIdentityEntry> GetAll()
        {
            string sql = "SELECT Id, DisplayName, AvatarContent, AvatarContentType FROM [Identity]";
            return DbConnection.Query<IdentityEntry>(sql).Cast<IIdentityEntry>().ToList();
        }

        /// <summary>
        /// Deletes the identity's IdentityRole and PasswordResetToken rows before the Identity row,
        /// all in one transaction. Only the Identity delete decides the outcome. If it removes
        /// nothing, the rollback also restores any child rows already deleted, and RecordNotFound
        /// is returned.
        /// </summary>
        public RepositoryResult Delete(Guid id)
        {
            using (IDbTransaction transaction = DbConnection.BeginTransaction())
            {
                DbConnection.Execute("DELETE FROM [IdentityRole] WHERE [IdentityId] = @id", new { id = id }, transaction);
                DbConnection.Execute("DELETE FROM [PasswordResetToken] WHERE [IdentityId] = @id", new { id = id }, transaction);
                int result = DbConnection.Execute("DELETE FROM [Identity] WHERE [Id] = @id", new { id = id }, transaction);
                if (result != 0)
                {
                    transaction.Commit();
                    return new RepositoryResult { Status = RepositoryResultStatus.Ok };
                }

                transaction.Rollback();
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            }
        }

        /// <summary>
        /// Same projection as GetAll, limited to one organisation; an unknown organisation gives an
        /// empty list.
        /// </summary>
        public List<IIdentityEntry> GetAllUsersForOrganisation(Guid organisationId)
        {
            string sql = "SELECT Id, DisplayName, AvatarContent, AvatarContentType FROM [Identity] WHERE [OrganisationId] = @organisationId";
            return DbConnection.Query<IdentityEntry>(sql, new { organisationId = organisationId }).Cast<IIdentityEntry>().ToList();
        }

        /// <summary>
        /// Returns null when no identity has this email, since FirstOrDefault gives null for a
        /// reference type on an empty result.
        /// </summary>
        public string GetPasswordHashForUser(string email)
        {
            string sql = "SELECT [PasswordHash] FROM [Identity] WHERE [Email] = @email";
            return DbConnection.Query<string>(sql, new { email }).FirstOrDefault();
        }

        /// <summary>
        /// The count is raised by the update itself, so two concurrent calls each add one.
        /// </summary>
        public RepositoryResult IncrementLockOutCount(Guid id)
        {
            // The read only tells a missing row from a present one. FirstOrDefault gives null when
            // no row matches, and also when the stored count is NULL; both lead to RecordNotFound.
            string sql = "SELECT [LockoutCount] FROM [Identity] WHERE [Id] = @id";
            int? lockoutCount = DbConnection.Query<int?>(sql, new { id }).FirstOrDefault();

            if (lockoutCount != null)
            {
                // Zero rows here means the row was gone by the time of the update, although the
                // read had found it.
                if (DbConnection.Execute("UPDATE [Identity] SET [LockoutCount] = [LockoutCount] + 1 WHERE [Id] = @id", new { id }) != 0)
                    return new RepositoryResult { Status = RepositoryResultStatus.Ok };
                return new RepositoryResult { Status = RepositoryResultStatus.InternalError };
            }

            return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
        }

        /// <summary>
        /// SetLockoutCount reports only whether a row changed, so an unknown id comes back as
        /// InternalError here rather than RecordNotFound.
        /// </summary>
        public RepositoryResult ResetLockOutCount(Guid id)
        {
            if (SetLockoutCount(id, 0))
                return new RepositoryResult { Status = RepositoryResultStatus.Ok };
            return new RepositoryResult { Status = RepositoryResultStatus.InternalError };
        }

        public RepositoryResult UpdateDisplayName(Guid id, string displayName)
        {
            string sql = "UPDATE [Identity] SET [DisplayName] = @displayName WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new {id, displayName});
            if (result == 0)
                return new RepositoryResult {Status = RepositoryResultStatus.RecordNotFound};
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        public RepositoryResult UpdateIsEnabled(Guid id, bool isEnabled)
        {
            string sql = "UPDATE [Identity] SET [IsEnabled] = @isEnabled WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id, isEnabled = isEnabled });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        public RepositoryResult UpdateIsLocked(Guid id, bool isLockedOut)
        {
            string sql = "UPDATE [Identity] SET [IsLocked] = @isLockedOut WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id, isLockedOut = isLockedOut });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        /// <summary>
        /// Clears the lock flag and the failure count in one statement, so neither is reset without
        /// the other.
        /// </summary>
        public RepositoryResult ResetLockedOut(Guid id)
        {
            string sql = "UPDATE [Identity] SET [IsLocked] = 0, [LockoutCount] = 0 WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        public RepositoryResult UpdateAvatar(Guid id, byte[] avatarContent, string avatarContentType)
        {
            // AvatarRevision is raised in the same statement that replaces the content, so each
            // successful call moves it up by one, for example from 2 to 3.
            string sql = "UPDATE [Identity] SET [AvatarContent] = @avatarContent, [AvatarContentType] = @avatarContentType, [AvatarRevision] = [AvatarRevision] + 1 WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id, avatarContent = avatarContent, avatarContentType = avatarContentType });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        public RepositoryResult UpdatePassword(Guid id, string passwordHash)
        {
            string sql = "UPDATE [Identity] SET [PasswordHash] = @passwordHash WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id, passwordHash = passwordHash });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        /// <summary>
        /// Looks an identity up by email; the private overload below does the same by id.
        /// </summary>
        public bool IdentityExists(string email)
        {
            string sql = "SELECT COUNT(Id) AS ExistingCount FROM [Identity] WHERE [Email] = @email";
            int result = DbConnection.ExecuteScalar<int>(sql, new { email = email });
            return result != 0;
        }

        /// <summary>
        /// True when at least one IdentityRole row links this identity and role.
        /// </summary>
        public bool IdentityHasRole(Guid identityId, Guid roleId)
        {
            string sql = "SELECT COUNT(RoleId) AS ExistingCount FROM [IdentityRole] WHERE [IdentityId] = @IdentityId AND [RoleId] = @roleId";
            int result = DbConnection.ExecuteScalar<int>(sql, new { identityId = identityId, roleId = roleId });
            return result != 0;
        }

        /// <summary>
        /// Checks the identity before the role, so when both are missing the identity message is
        /// returned. The two checks and the insert are separate statements with no transaction
        /// around them.
        /// </summary>
        public RepositoryResult AssignRoleToIdentity(Guid identityId, Guid roleId)
        {
            if (!IdentityExists(identityId))
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound, Message = "Specified identity not found" };

            if (!RoleExists(roleId))
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound, Message = "Specified role not found" };

            int result = DbConnection.Execute("INSERT [IdentityRole] (IdentityId, RoleId) VALUES (@identityId, @roleId)", new { identityId = identityId, roleId = roleId });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.InternalError };

            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        /// <summary>
        /// Returns false when the pair was not linked, so nothing was deleted.
        /// </summary>
        public bool RemoveRoleFromIdentity(Guid identityId, Guid roleId)
        {
            int result = DbConnection.Execute("DELETE FROM [IdentityRole] WHERE [IdentityId]=@identityId AND [RoleId]=@roleId", new { identityId = identityId, roleId = roleId });
            return result != 0;
        }

        private bool IdentityExists(Guid id)
        {
            // COUNT always yields exactly one row, so First has a row to return even for an
            // unknown id.
            int existing = DbConnection.Query<int>("SELECT COUNT(Id) AS ExistingCount FROM [Identity] WHERE [Id]=@id", new { id = id }).First();
            return existing != 0;
        }

        private bool RoleExists(Guid id)
        {
            int existing = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM [Role] WHERE [Id]=@id", new { id = id });
            return existing != 0;
        }

        /// <summary>
        /// Used by ResetLockOutCount; returns true when a row was updated.
        /// </summary>
        private bool SetLockoutCount(Guid id, int lockoutCount)
        {
            string sql = "UPDATE [Identity] SET [LockoutCount] = @lockoutCount WHERE [Id] = @id";
            return DbConnection.Execute(sql, new { id, lockoutCount }) != 0;
        }

        /// <summary>
        /// Selects roles through an IN subquery on IdentityRole, so each matching Role row appears
        /// once. An identity with no links gets an empty list, not null.
        /// </summary>
        private IList<IRole> GetRolesForIdentity(Guid id)
        {
            string sql = "SELECT * FROM [Role] WHERE [Id] IN (SELECT [RoleId] FROM [IdentityRole] WHERE [IdentityId]=@id)";
            return DbConnection.Query<Role>(sql, new { id }).Cast<IRole>().ToList();

        }

        /// <summary>
        /// Only clears the reference. The connection is neither closed nor disposed here, so it
        /// stays with whoever passed it in.
        /// </summary>
        public void Dispose()
        {
            DbConnection = null;
        }
    }
}
