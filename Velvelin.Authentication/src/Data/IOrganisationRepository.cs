/*
 * Storage contract for organisations: creation under an id the caller chooses, lookups by id or
 * display name, deletion, and updates of the name, the enabled flag and the logo.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
	public interface IOrganisationRepository
	{
		RepositoryCreateResult Create(Guid id, string displayName);
		IOrganisation GetById(Guid id);
		IList<IOrganisation> GetAll();
		RepositoryResult Delete(Guid id);
		IOrganisation GetByName(string displayName);
		IOrganisationLogo GetLogoById(Guid id);
		RepositoryResult UpdateDisplayName(Guid id, string displayName);
		RepositoryResult UpdateIsEnabled(Guid id, bool isEnabled);
		RepositoryResult UpdateLogo(Guid id, byte[] logoContent, string logoContentType);
	}
}
