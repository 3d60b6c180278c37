/*
 * Declares the operations for managing user identities: creating them within an organisation,
 * fetching one by email or id, listing all or per organisation, deleting, and changing display
 * name, password, enabled and lockout flags, avatar and roles. Changes and checks return an
 * ActionResult, while lookups return identity, avatar or entry objects.
 */
using ApplicationUtils;
using Velvelin.Authentication.Data;
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication
{
    public interface IIdentityManager
    {
        /// <summary>
        /// Creates the identity with the given properties.
        /// </summary>
        ActionResult Create(string email, string password, string displayName, IList<Guid> roleIds, IOrganisation organisation);

        /// <summary>
        /// Same inputs as the overload above, but the organisation is given by its id instead of an
        /// object.
        /// </summary>
        ActionResult Create(string email, string password, string displayName, IList<Guid> roleIds, Guid organisationId);

        /// <summary>
        /// Takes the create inputs except the organisation and reports the outcome as an
        /// ActionResult.
        /// </summary>
        ActionResult CouldCreateIdentity(string email, string password, string displayName, IList<Guid> roleIds);

        IIdentity GetByEmail(string email);

        IIdentity GetById(Guid id);

        IIdentityAvatar GetAvatarById(Guid id);

        IList<IIdentityEntry> GetAllUsers();

        IList<IIdentityEntry> GetAllUsersForOrganisation(Guid organisationId);

        ActionResult Delete(Guid id);

        ActionResult UpdateDisplayName(Guid id, string displayName);

        ActionResult UpdatePassword(Guid id, string password);

        ActionResult UpdateIsEnabled(Guid id, bool isEnabled);

        ActionResult UpdateIsLockedOut(Guid id, bool isLockedOut);

        ActionResult ResetLockedOut(Guid id);

        ActionResult UpdateAvatar(Guid id, byte[] avatarContent, string avatarContentType);

        ActionResult AssignRoleToIdentity(Guid identityId, Guid roleId);

        ActionResult RemoveRoleFromIdentity(Guid identityId, Guid roleId);
    }
}
