/*
 * Declares how password reset tokens are created, fetched and removed, each keyed by the
 * identity's id.
 */
using ApplicationUtils;
using Velvelin.Authentication.Data;
using System;

namespace Velvelin.Authentication
{
    public interface IPasswordResetManager
    {
        IPasswordResetToken CreatePasswordResetToken(Guid identityId);

        IPasswordResetToken GetPasswordResetToken(Guid identityId);

        ActionResult RemovePasswordResetToken(Guid identityId);
    }
}
