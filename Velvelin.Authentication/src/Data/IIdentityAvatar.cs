/*
 * An identity's avatar bytes and content type, as GetAvatarById returns them.
 */
using System;

namespace Velvelin.Authentication.Data
{
	public interface IIdentityAvatar
	{
		Guid Id { get; set; }
		string DisplayName { get; set; }
		byte[] AvatarContent { get; set; }
		string AvatarContentType { get; set; }
	}
}
