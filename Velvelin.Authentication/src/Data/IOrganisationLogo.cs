/*
 * An organisation's logo bytes and content type, as GetLogoById returns them.
 */
using System;

namespace Velvelin.Authentication.Data
{
	public interface IOrganisationLogo
	{
		Guid Id { get; set; }
		string DisplayName { get; set; }
		byte[] LogoContent { get; set; }
		string LogoContentType { get; set; }
	}
}
