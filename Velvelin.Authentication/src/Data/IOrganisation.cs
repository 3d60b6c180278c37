/*
 * An organisation with its enabled flag and its logo bytes, content type and revision.
 */
using System;

namespace Velvelin.Authentication.Data
{
	public interface IOrganisation
	{
		Guid Id { get; set; }
		string DisplayName { get; set; }
		bool IsEnabled { get; set; }
		string LogoContentType { get; set; }
		byte[] LogoContent { get; set; }
		int LogoRevision { get; set; }
	}
}
