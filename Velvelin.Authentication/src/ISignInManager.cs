/*
 * Declares password sign-in returning a SignInResult, plus settings for lockout after failed
 * passwords.
 */
using Velvelin.Authentication.Results;

namespace Velvelin.Authentication
{
    public interface ISignInManager
    {
        bool LockoutOnFailedPasswordsEnabled { get; set; }

        int LockoutOnFailedPasswordsCount { get; set; }

        SignInResult PasswordSignIn(string email, string password);
    }
}
