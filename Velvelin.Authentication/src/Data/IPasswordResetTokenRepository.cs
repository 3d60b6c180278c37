/*
 * Creates, reads and removes an identity's reset token, addressed by the identity id.
 */
using System;

namespace Velvelin.Authentication.Data
{
	public interface IPasswordResetTokenRepository
	{
		IPasswordResetToken Create(Guid identityId);
		IPasswordResetToken Get(Guid identityId);
		bool Remove(Guid identityId);
	}
}
