/*
 * Pairs the identity from a sign-in attempt with a status telling success, lockout, disablement or
 * failure.
 */
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication.Results
{
    public class SignInResult
    {
        public IIdentity Identity { get; set; }
        public SignInStatus Status { get; set; }
    }

    public enum SignInStatus
    {
        Success,
        AccountLockedOut,
        AccountDisabled,
        Failed
    }
}
