/*
 * Pairs an identity id with the Guid token issued for resetting its password.
 */
using System;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication
{
	public class PasswordResetToken : IPasswordResetToken
	{
		public Guid IdentityId { get; set; }
		public Guid Token { get; set; }
	}
}
