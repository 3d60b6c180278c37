/*
 * Holds an identity's email, display name, enabled and locked flags, roles, organisation and
 * avatar data, plus the failed-attempt count that SignInManager compares with its lockout
 * threshold.
 */
using System;
using System.Collections.Generic;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication
{
	public class Identity : IIdentity
	{
		public Guid Id { get; set; }
		public string Email { get; set; }
		public string DisplayName { get; set; }
		public bool IsEnabled { get; set; }
		public bool IsLocked { get; set; }
		public int LockoutCount { get; set; }
		public IList<IRole> Roles { get; set; }
		public IOrganisation Organisation { get; set; }
		public string AvatarContentType { get; set; }		
		public byte[] AvatarContent { get; set; }
		public int AvatarRevision { get; set; }
	}
}
