/*
 * Storage contract for identities: creation with a password hash, roles and an organisation,
 * lookups by email or id, per-field updates, lockout counting and role assignment. Passwords come
 * in and go out only as hashes, so callers hash them. Most changes report through
 * RepositoryResult, while the existence checks and RemoveRoleFromIdentity answer with a bool.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
	public interface IIdentityRepository
	{
		RepositoryCreateResult Create(string email, string passwordHash, string displayName, IList<Guid> roleIds, Guid organisationId);
		IIdentity GetByEmail(string email);
		IIdentity GetById(Guid id);
		IIdentityAvatar GetAvatarById(Guid id);
		List<IIdentityEntry> GetAll();
		List<IIdentityEntry> GetAllUsersForOrganisation(Guid organisationId);
		RepositoryResult Delete(Guid id);
		string GetPasswordHashForUser(string email);
		RepositoryResult IncrementLockOutCount(Guid id);
		RepositoryResult ResetLockOutCount(Guid id);
		RepositoryResult UpdateDisplayName(Guid id, string displayName);
		RepositoryResult UpdateIsEnabled(Guid id, bool isEnabled);
		RepositoryResult UpdateIsLocked(Guid id, bool isLockedOut);
		RepositoryResult ResetLockedOut(Guid id);
		RepositoryResult UpdateAvatar(Guid id, byte[] avatarContent, string avatarContentType);
		RepositoryResult UpdatePassword(Guid id, string passwordHash);
		bool IdentityExists(string email);
		bool IdentityHasRole(Guid identityId, Guid roleId);
		RepositoryResult AssignRoleToIdentity(Guid identityId, Guid roleId);
		bool RemoveRoleFromIdentity(Guid identityId, Guid roleId);
	}
}
