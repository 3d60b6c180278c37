/*
 * Creates, reads and updates organisations through IOrganisationRepository, and can create an
 * organisation together with its first identity through IIdentityManager. As in IdentityManager,
 * each create first runs a CouldCreate check that returns the first problem found. Updates reject
 * Guid.Empty and map repository statuses to ActionResult values. Whether display names must be
 * unique is chosen per call by displayNameMustBeUnique.
 */
using ApplicationUtils;
using Velvelin.Authentication.Data;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Velvelin.Authentication
{
	public class OrganisationManager : IOrganisationManager
	{
		private IOrganisationRepository _organisationRepository;
		private IIdentityManager _identityManager;

		public OrganisationManager(IOrganisationRepository organisationRepository, IIdentityManager identityManager)
		{
			_organisationRepository = organisationRepository;
			_identityManager = identityManager;
		}

		/// <summary>
		/// Generates a fresh Guid so that callers who don't choose an id still go through the
		/// id-taking overload.
		/// </summary>
		public ActionResult Create(string displayName, bool displayNameMustBeUnique)
		{
			var id = Guid.NewGuid();

			return Create(id, displayName, displayNameMustBeUnique);
		}

		/// <summary>
		/// Runs the validation itself, so a direct call is checked the same way. The returned id
		/// comes from the repository result, not from the id argument.
		/// </summary>
		public ActionResult Create(Guid id, string displayName, bool displayNameMustBeUnique)
		{
			var createResult = CouldCreateOrganisation(displayName, displayNameMustBeUnique);

			if (createResult.Status == ActionStatus.Failure)
				return createResult;

			var result = _organisationRepository.Create(id, displayName);

			if (result.Status != RepositoryResultStatus.Success)
				return DataLayerResult.Failure("Could not create organisation");

			return EntityCreationResult.Success(result.Id);
		}

		/// <summary>
		/// GetByName runs only when uniqueness is requested; with displayNameMustBeUnique false,
		/// two organisations may share a name.
		/// </summary>
		public ActionResult CouldCreateOrganisation(string displayName, bool displayNameMustBeUnique)
		{
			if (String.IsNullOrWhiteSpace(displayName))
				return ArgumentOutOfRangeResult.Failure("displayName", "You must specify a display name");

			if (displayNameMustBeUnique)
			{
				var existingOrganisation = _organisationRepository.GetByName(displayName);
				if (existingOrganisation != null)
					return ArgumentOutOfRangeResult.Failure("displayName", "An organisation with that name already exists.");
			}

			return ActionResult.Success();
		}

		/// <summary>
		/// The organisation and the identity are both validated before either is written, so bad
		/// input for either leaves nothing created. The organisation is then created and its new id
		/// is passed to IdentityManager.Create, which validates again before writing the identity.
		/// On success the organisation's id, not the identity's, is returned.
		/// </summary>
		public ActionResult CreateWithIdentity(string displayName, bool displayNameMustBeUnique, string email, string password, string identityDisplayName, IList<Guid> roleIds)
		{
			var createOrganisationActionResult = CouldCreateOrganisation(displayName, displayNameMustBeUnique);
			if (createOrganisationActionResult.Status == ActionStatus.Failure)
				return createOrganisationActionResult;

			var createIdentityActionResult = _identityManager.CouldCreateIdentity(email, password, identityDisplayName, roleIds);
			if (createIdentityActionResult.Status == ActionStatus.Failure)
				return createIdentityActionResult;

			var createOrganisationResult = Create(displayName, displayNameMustBeUnique);
			if (createOrganisationResult.Status == ActionStatus.Failure)
				return createOrganisationResult;

			// The cast relies on Create returning an EntityCreationResult on its success path.
			var organisationId = ((EntityCreationResult)createOrganisationResult).Id;

			var createIdentityResult = _identityManager.Create(email, password, identityDisplayName, roleIds, organisationId);
			if (createIdentityResult.Status == ActionStatus.Failure)
				return createIdentityResult;

			return EntityCreationResult.Success(organisationId);
		}

		public IOrganisation GetById(Guid id)
		{
			return _organisationRepository.GetById(id);
		}

		public IList<IOrganisation> GetAll()
		{
			return _organisationRepository.GetAll();
		}

		/// <summary>
		/// Guid.Empty gives null without a repository call, while GetById above passes any id
		/// through.
		/// </summary>
		public IOrganisationLogo GetLogoById(Guid id)
		{
			if (id == Guid.Empty)
				return null;

			return _organisationRepository.GetLogoById(id);
		}

		public ActionResult Delete(Guid id)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an organisation id");

			var deleteResult = _organisationRepository.Delete(id);
			switch (deleteResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not delete organisation: Specified organisation not found");

				default:
					return DataLayerResult.Failure("Could not delete organisation: " + deleteResult.Message);
			}
		}

		/// <summary>
		/// A name of only spaces is rejected before the uniqueness lookup.
		/// </summary>
		public ActionResult UpdateDisplayName(Guid id, string displayName, bool displayNameMustBeUnique)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			if (String.IsNullOrWhiteSpace(displayName))
				return ArgumentOutOfRangeResult.Failure("displayName", "You must specify a display name");

			if (displayNameMustBeUnique)
			{
				var existingOrganisation = _organisationRepository.GetByName(displayName);
				// The name may belong to the organisation being renamed: renaming organisation A
				// to its current name finds A itself, whose Id equals id, so the check passes.
				// Only a different organisation with that name causes failure.
				if (existingOrganisation != null && existingOrganisation.Id != id)
					return ArgumentOutOfRangeResult.Failure("displayName", "An organisation with that name already exists.");
			}


			var updateResult = _organisationRepository.UpdateDisplayName(id, displayName);

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not update isEnabled state: Specified organisation not found");

				default:
					return DataLayerResult.Failure("Could not update isEnabled state: " + updateResult.Message);
			}
		}

		public ActionResult UpdateIsEnabled(Guid id, bool isEnabled)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an identity id");

			var updateResult = _organisationRepository.UpdateIsEnabled(id, isEnabled);

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not update isEnabled state: Specified organisation not found");

				default:
					return DataLayerResult.Failure("Could not update isEnabled state: " + updateResult.Message);
			}
		}

		/// <summary>
		/// Follows the same rules as IdentityManager.UpdateAvatar: null clears the logo, and a
		/// non-null array must be non-empty and have a non-blank content type.
		/// </summary>
		public ActionResult UpdateLogo(Guid id, byte[] logoContent, string logoContentType)
		{
			if (id == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("id", "You must specify an organisation id");

			RepositoryResult updateResult;
			if (logoContent == null)
				updateResult = _organisationRepository.UpdateLogo(id, null, null);
			else
			{
				if (logoContent.Length == 0 || String.IsNullOrWhiteSpace(logoContentType))
					return ArgumentOutOfRangeResult.Failure("logoContent", "If you specify a new logo, it must have content and a content type");

				updateResult = _organisationRepository.UpdateLogo(id, logoContent, logoContentType);
			}

			switch (updateResult.Status)
			{
				case RepositoryResultStatus.Success:
					return ActionResult.Success();

				case RepositoryResultStatus.EntityNotFound:
					return ArgumentOutOfRangeResult.Failure("id", "Could not update logo: Specified organisation not found");

				default:
					return DataLayerResult.Failure("Could not update logo: " + updateResult.Message);
			}
		}
	}
}
