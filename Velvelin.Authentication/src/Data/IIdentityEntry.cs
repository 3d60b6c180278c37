/*
 * One identity in the lists that GetAll and GetAllUsersForOrganisation return.
 */
using System;

namespace Velvelin.Authentication.Data
{
	public interface IIdentityEntry
	{
		Guid Id { get; set; }
		string DisplayName { get; set; }
		string AvatarContentType { get; set; }
		byte[] AvatarContent { get; set; }
	}
}
