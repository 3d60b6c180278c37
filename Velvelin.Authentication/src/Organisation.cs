/*
 * Holds an organisation's id, display name, enabled flag and logo; SignInManager refuses sign-in
 * when IsEnabled is false.
 */
using System;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication
{
	public class Organisation : IOrganisation
	{
		public Guid Id { get; set; }
		public string DisplayName { get; set; }
		public bool IsEnabled { get; set; }
		public string LogoContentType { get; set; }		
		public byte[] LogoContent { get; set; }
		public int LogoRevision { get; set; }
	}
}
