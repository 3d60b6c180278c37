/*
 * Carries an organisation's id and display name with its logo bytes and content type.
 */
using System;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication
{
	public class OrganisationLogo : IOrganisationLogo
	{
		public Guid Id { get; set; }
		public string DisplayName { get; set; }
		public byte[] LogoContent { get; set; }
		public string LogoContentType { get; set; }
	}
}
