/*
 * A reset token issued for one identity and keyed by its id.
 */
using System;

namespace Velvelin.Authentication.Data
{
	public interface IPasswordResetToken
	{
		Guid IdentityId { get; set; }
		Guid Token { get; set; }
	}
}
