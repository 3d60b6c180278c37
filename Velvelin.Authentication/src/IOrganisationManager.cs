/*
 * Declares the operations for managing organisations: creating them, optionally with a first
 * identity, fetching by id, listing, deleting, and updating display name, enabled flag and logo.
 * Creating and renaming take a flag saying whether the display name must be unique.
 */
using ApplicationUtils;
using Velvelin.Authentication.Data;
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication
{
    public interface IOrganisationManager
    {
        /// <summary>
        /// Creates the organisation with the given properties.
        /// </summary>
        ActionResult Create(string displayName, bool displayNameMustBeUnique);

        /// <summary>
        /// Overload that takes the new organisation's id from the caller.
        /// </summary>
        ActionResult Create(Guid id, string displayName, bool displayNameMustBeUnique);

        ActionResult CouldCreateOrganisation(string displayName, bool displayNameMustBeUnique);

        /// <summary>
        /// Takes both the organisation's fields and a first identity's email, password, display
        /// name and role ids in one call.
        /// </summary>
        ActionResult CreateWithIdentity(string displayName, bool displayNameMustBeUnique, string email, string password, string identityDisplayName, IList<Guid> roleIds);

        IOrganisation GetById(Guid id);

        IList<IOrganisation> GetAll();

        IOrganisationLogo GetLogoById(Guid id);

        ActionResult Delete(Guid id);

        ActionResult UpdateDisplayName(Guid id, string displayName, bool displayNameMustBeUnique);
        
        ActionResult UpdateIsEnabled(Guid id, bool isEnabled);

        ActionResult UpdateLogo(Guid id, byte[] logoContent, string logoContentType);
    }
}
