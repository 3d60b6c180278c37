/*
 * Carries an identity's id and display name together with its avatar bytes and content type.
 */
using System;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication
{
	public class IdentityAvatar : IIdentityAvatar
	{
		public Guid Id { get; set; }
		public string DisplayName { get; set; }
		public byte[] AvatarContent { get; set; }
		public string AvatarContentType { get; set; }
	}
}
