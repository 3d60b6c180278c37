/*
 * Validates and carries out changes to identities, turning repository outcomes into ActionResult
 * values. Emails are lowercased before validation, lookup and storage, and passwords reach the
 * repository only after the hash function has hashed them. Creation runs CouldCreateIdentity
 * first, so the argument, format, complexity and duplicate checks all finish before the
 * organisation is checked and the repository is written. Most update methods reject Guid.Empty,
 * make one repository call and map its status: Success to success, EntityNotFound to an id
 * argument failure, and anything else to a data layer failure carrying the repository message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Velvelin.Authentication.Data;
using Velvelin.Authentication.Results;
using ApplicationUtils;

namespace Velvelin.Authentication
{
	public class IdentityManager : IIdentityManager
	{
		/// <summary>
		/// Injected collaborators, set once in the constructor; the hash function and the
		/// complexity checker decide which passwords are accepted and what is stored.
		/// </summary>
		private IIdentityRepository _identityRepository;
		private IOrganisationRepository _organisationRepository;
		private ICryptoHashFunction _cryptoHashFunction;
		private IPasswordComplexityChecker _passwordComplexityChecker;
		private IEmailValidator _emailValidator;

		public IdentityManager(IIdentityRepository identityRepository, IOrganisationRepository organisationRepository, ICryptoHashFunction cryptoHashFunction, IPasswordComplexityChecker passwordComplexityChecker,
													IEmailValidator emailValidator)
		{
			_identityRepository = identityRepository;
			_organisationRepository = organisationRepository;
			_cryptoHashFunction = cryptoHashFunction;
			_passwordComplexityChecker = passwordComplexityChecker;
			_emailValidator = emailValidator;
		}

		/// <summary>
		/// A null organisation becomes Guid.Empty, which then goes through the same organisation
		/// lookup as any other id.
		/// </summary>
		public ActionResult Create(string email, string password, string displayName, IList<Guid> roleIds, IOrganisation organisation)
		{
			var organisationId = organisation == null ? Guid.Empty : organisation.Id;
			return Create(email, password, displayName, roleIds, organisationId);
		}

		public ActionResult Create(string email, string password, string displayName, IList<Guid> roleIds, Guid organisationId)
		{
			var identityEmail = email?.ToLowerInvariant();

			// Validation reads nothing but the duplicate check, so a failure here leaves both
			// repositories untouched.
			var createIdentityActionResult = CouldCreateIdentity(identityEmail, password, displayName, roleIds);

			if (createIdentityActionResult.Status == ActionStatus.Failure)
				return createIdentityActionResult;

			// The organisation must exist before the identity is written; this lookup comes after
			// validation, so bad input is reported first.
			if (_organisationRepository.GetById(organisationId) == null)
				return ArgumentOutOfRangeResult.Failure("organisationId", "The specified organisation was not found.");

			var passwordHash = _cryptoHashFunction.HashPassword(password);
			var result = _identityRepository.Create(identityEmail, passwordHash, displayName, roleIds, organisationId);

			// On success the new identity's id is returned inside an EntityCreationResult.
			if (result.Status == RepositoryResultStatus.Success)
				return EntityCreationResult.Success(result.Id);
			else
				return DataLayerResult.Failure("Could not create identity: " + result.Message);
		}

		/// <summary>
		/// Checks run in order and the first failure wins: missing email, password, display name or
		/// roles, then email format, then password complexity, then an existing identity with the
		/// same lowercased email. Only the last check reads the repository, and the organisation is
		/// not checked here.
		/// </summary>
		public ActionResult CouldCreateIdentity(string email, string password, string displayName, IList<Guid> roleIds)
		{
			var identityEmail = email?.ToLowerInvariant();

			if (String.IsNullOrWhiteSpace(identityEmail))
				return ArgumentOutOfRangeResult.Failure("email", "You must specify an email address");

			if (String.IsNullOrWhiteSpace(password))
				return ArgumentOutOfRangeResult.Failure("password", "You must specify a password");

			if (String.IsNullOrWhiteSpace(displayName))
				return ArgumentOutOfRangeResult.Failure("displayName", "You must specify a display name");

			if (roleIds == null || roleIds.Count == 0)
				return ArgumentOutOfRangeResult.Failure("roleIds", "You must specify at least one role");

			if (!IsValidEmail(identityEmail))
				return ArgumentOutOfRangeResult.Failure("email", "The email address given is not a valid email address.");

			// The email is passed as an exclusion so the checker can compare the password against
			// it; the checker's own message is appended to the failure text.
			ActionResult passwordComplexityCheck = _passwordComplexityChecker.IsComplexEnough(new List<string>() { email }, password);
			if (passwordComplexityCheck.Status != ActionStatus.Success)
				return ArgumentOutOfRangeResult.Failure("password", "Your chosen password does not meet the complexity requirements: " + passwordComplexityCheck.Message);


			if (_identityRepository.IdentityExists(identityEmail))
				return ArgumentOutOfRangeResult.Failure("email", "A user with that email address already exists.");

			return ActionResult.Success();
		}

		/// <summary>
		/// A null or blank email gives null without asking the repository; otherwise the lowercased
		/// form is looked up, so lookups ignore case.
		/// </summary>
		public IIdentity GetByEmail(string email)
		{
			var identityEmail = email?.ToLowerInvariant();

			if (String.IsNullOrWhiteSpace(email))
				return null;

			return _identityRepository.GetByEmail(identityEmail);
		}

		/// <summary>
		/// Guid.Empty is treated as no id and gives null without a repository call, as in
		/// GetAvatarById.
		/// </summary>
		public IIdentity GetById(Guid id)
		{
			if (id == Guid.Empty)
				return null;

			return _identityRepository.GetById(id);
		}

		public IIdentityAvatar GetAvatarById(Guid id)
		{
			if (id == Guid.Empty)
				return null;

			return _identityRepository.GetAvatarById(id);
		}

		/// <summary>
		/// Both listing methods pass straight through to the repository with no checks.
		/// </summary>
		public IList<IIdentityEntry> GetAllUsers()
		{
			return _identityRepository.GetAll();
		}

		public IList<IIdentityEntry> GetAllUsersForOrganisation(Guid organisationId)
		{
			return _identityRepository.GetAllUsersForOrganisation(organisationId);
		}

		/// <summary>
		/// EntityNotFound becomes an id argument failure; any other non-success status becomes a
		/// data layer failure with the repository message.
		/// </summary>
		public ActionResult Delete(Guid id)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			var deleteResult = _identityRepository.Delete(id);
			switch (deleteResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not delete identity: Specified identity not found");

				default:
					return DataLayerResult.Failure("Could not delete identity: " + deleteResult.Message);
			}
		}

		/// <summary>
		/// Both arguments are checked before the repository is called, so a name of only spaces is
		/// rejected.
		/// </summary>
		public ActionResult UpdateDisplayName(Guid id, string displayName)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			if (String.IsNullOrWhiteSpace(displayName))
				return ArgumentOutOfRangeResult.Failure("displayName", "You must specify a display name");

			var updateResult = _identityRepository.UpdateDisplayName(id, displayName);

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not update display name : Specified identity not found");

				default:
					return DataLayerResult.Failure("Could not update display name: " + updateResult.Message);
			}
		}

		/// <summary>
		/// Unlike the other updates, this reads the identity first, both to report a missing
		/// identity and to get its email as the complexity exclusion. The password is hashed only
		/// after it passes that check.
		/// </summary>
		public ActionResult UpdatePassword(Guid id, string password)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			if (String.IsNullOrWhiteSpace(password))
				return ArgumentOutOfRangeResult.Failure("password", "You must specify a password");

			var identity = _identityRepository.GetById(id);
			if (identity == null)
				return ArgumentOutOfRangeResult.Failure("id", "Could not update password: Specified identity not found.");

			ActionResult passwordComplexityCheck = _passwordComplexityChecker.IsComplexEnough(new List<string>() { identity.Email }, password);
			if (passwordComplexityCheck.Status != ActionStatus.Success)
				return ArgumentOutOfRangeResult.Failure("password", "Your chosen password does not meet the complexity requirements: " + passwordComplexityCheck.Message);

			var passwordHash = _cryptoHashFunction.HashPassword(password);
			var result = _identityRepository.UpdatePassword(id, passwordHash);

			if (result.Status == RepositoryResultStatus.Success)
				return ActionResult.Success();
			else
				return DataLayerResult.Failure("Could not update password: " + result.Message);
		}

		/// <summary>
		/// SignInManager reports AccountDisabled for identities whose enabled flag is false.
		/// </summary>
		public ActionResult UpdateIsEnabled(Guid id, bool isEnabled)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			var updateResult = _identityRepository.UpdateIsEnabled(id, isEnabled);

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not update isEnabled state: Specified identity not found");

				default:
					return DataLayerResult.Failure("Could not update isEnabled state: " + updateResult.Message);
			}
		}

		/// <summary>
		/// Uses the same UpdateIsLocked call that SignInManager makes when the failed-attempt
		/// threshold is reached.
		/// </summary>
		public ActionResult UpdateIsLockedOut(Guid id, bool isLockedOut)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			var updateResult = _identityRepository.UpdateIsLocked(id, isLockedOut);

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not update isLockedOut state: Specified identity not found");

				default:
					return DataLayerResult.Failure("Could not update isLockedOut state: " + updateResult.Message);
			}
		}

		public ActionResult ResetLockedOut(Guid id)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			var updateResult = _identityRepository.ResetLockedOut(id);

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not reset isLockedOut state: Specified identity not found");

				default:
					return DataLayerResult.Failure("Could not reset isLockedOut state: " + updateResult.Message);
			}
		}

		/// <summary>
		/// A null avatarContent clears the avatar by passing null for both content and type. A
		/// non-null array must be non-empty and come with a non-blank type: an empty byte array
		/// with "image/png" is rejected.
		/// </summary>
		public ActionResult UpdateAvatar(Guid id, byte[] avatarContent, string avatarContentType)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			RepositoryResult updateResult;
			if (avatarContent == null)
				updateResult = _identityRepository.UpdateAvatar(id, null, null);
			else
			{
				if (avatarContent.Length == 0 || String.IsNullOrWhiteSpace(avatarContentType))
					return ArgumentOutOfRangeResult.Failure("avatarContent", "If you specify a new avatar, it must have content and a content type");

				updateResult = _identityRepository.UpdateAvatar(id, avatarContent, avatarContentType);
			}

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not update avatar: Specified identity not found");

				default:
					return DataLayerResult.Failure("Could not update avatar: " + updateResult.Message);
			}
		}

		/// <summary>
		/// If the identity already has the role, success is returned without writing. Any
		/// non-success status from the assignment, including EntityNotFound, becomes a data layer
		/// failure.
		/// </summary>
		public ActionResult AssignRoleToIdentity(Guid identityId, Guid roleId)
		{
			if (identityId == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("identityId", "You must specify an identity id");

			if (roleId == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("roleId", "You must specify a role id");

			if (_identityRepository.IdentityHasRole(identityId, roleId))
				return ActionResult.Success();

			var result = _identityRepository.AssignRoleToIdentity(identityId, roleId);

			switch (result.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				default:
					return DataLayerResult.Failure("Could not assign role to identity: " + result.Message);
			}
		}

		public ActionResult RemoveRoleFromIdentity(Guid identityId, Guid roleId)
		{
			if (identityId == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("identityId", "You must specify an identity id");

			if (roleId == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("roleId", "You must specify a role id");

			// Removing a role the identity doesn't have counts as success, mirroring
			// AssignRoleToIdentity.
			if (!_identityRepository.IdentityHasRole(identityId, roleId))
				return ActionResult.Success();

			// The repository answers only true or false, so this failure carries no repository
			// message.
			if (!_identityRepository.RemoveRoleFromIdentity(identityId, roleId))
				return DataLayerResult.Failure("Could not remove role from identity");

			return ActionResult.Success();
		}

		/// <summary>
		/// Routes the format check through the injected IEmailValidator.
		/// </summary>
		private bool IsValidEmail(string email)
		{
			return _emailValidator.IsValidEmail(email);
		}
	}
}
