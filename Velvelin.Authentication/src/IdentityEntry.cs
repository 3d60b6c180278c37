/*
 * A lighter identity record with id, display name and avatar, without email, flags or roles.
 */
using System;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication
{
	public class IdentityEntry : IIdentityEntry
	{
		public Guid Id { get; set; }
		public string DisplayName { get; set; }
		public string AvatarContentType { get; set; }		
		public byte[] AvatarContent { get; set; }
	}
}
