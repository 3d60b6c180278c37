/*
 * Account record the identity repository returns: identity fields, lockout state, roles, the
 * owning organisation and an avatar with a revision.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
	public interface IIdentity
	{
		Guid Id { get; set; }
		string Email { get; set; }
		string DisplayName { get; set; }
		bool IsEnabled { get; set; }
		bool IsLocked { get; set; }
		int LockoutCount { get; set; }
		IList<IRole> Roles { get; set; }
		IOrganisation Organisation { get; set; }
		string AvatarContentType { get; set; }
		byte[] AvatarContent { get; set; }
		int AvatarRevision { get; set; }
	}
}
