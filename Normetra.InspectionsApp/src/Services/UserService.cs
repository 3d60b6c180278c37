/*
 * Lets the API decide a sign-in when it answers, and the stored hashes when it can't be reached.
 * The signed-in user is then kept in memory and in the cache file that the constructor reads back.
 * Only a sign-in the API confirmed adds or replaces a stored hash.
 */
namespace Normetra.InspectionsApp.Services
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Normetra.InspectionsApp.Endpoints;
    using Velvelin.Authentication;
    using Velvelin.Authentication.Results;

    /// <summary>
    /// Signs in through the Normetra API. Credentials that signed in before are kept, their
    /// password only as a hash, so the same user can sign in while the API can't be reached.
    /// </summary>
    public class UserService : IUserService
    {
        private readonly IAccountEndpoint _accountEndpoint;
        private readonly ICacheService _cacheService;
        private readonly ICryptoHashFunction _cryptoHashFunction = new StandardCryptoHashFunction();

        public UserService(IAccountEndpoint accountEndpoint, ICacheService cacheService)
        {
            _accountEndpoint = accountEndpoint;
            _cacheService = cacheService;
            CurrentUser = cacheService.GetCurrentCredentials();
        }

        public CredentialsAndIdentity CurrentUser { get; private set; }

        public async Task<SignInResult> SignIn(string userName, string password)
        {
            var credentials = new Credentials(userName, password);
            var response = await _accountEndpoint.SignIn(credentials);

            SignInResult result;
            // An answered request decides on its own, even with an error status: empty data counts
            // as failed, and the stored hashes are not tried.
            if (response.Reached)
                result = response.Data ?? new SignInResult { Status = SignInStatus.Failed };
            else
                result = SignInFromKnownCredentials(credentials);

            if (result.Status == SignInStatus.Success)
            {
                // The cast needs the identity to be an Identity, the class that JsonSettings reads
                // IIdentity as.
                CurrentUser = new CredentialsAndIdentity { Credentials = credentials, Identity = (Identity)result.Identity };
                _cacheService.StoreCurrentCredentials(CurrentUser);
                // An offline sign-in only checks stored hashes, so it never adds or changes one.
                if (response.Reached)
                    RememberCredentials(CurrentUser);
            }

            return result;
        }

        public void SignOut()
        {
            // Known credentials stay, so the same user can still sign in offline after signing
            // out.
            CurrentUser = null;
            _cacheService.StoreCurrentCredentials(null);
        }

        private SignInResult SignInFromKnownCredentials(Credentials credentials)
        {
            // User names match without regard to case; the typed password is checked against the
            // stored hash.
            var known = _cacheService.GetKnownCredentials().FirstOrDefault(c => string.Equals(c.Credentials.UserName, credentials.UserName, StringComparison.OrdinalIgnoreCase));
            if (known != null && _cryptoHashFunction.ValidatePasswordHash(credentials.Password, known.Credentials.Password))
                return new SignInResult { Status = SignInStatus.Success, Identity = known.Identity };

            return new SignInResult { Status = SignInStatus.Failed };
        }

        private void RememberCredentials(CredentialsAndIdentity user)
        {
            // Drops any entry with the same name, ignoring case, before adding, so each user name
            // has one entry: with "ann" and "Bob" stored, "BOB" signing in leaves "ann" and the
            // new "BOB".
            var known = _cacheService.GetKnownCredentials().Where(c => !string.Equals(c.Credentials.UserName, user.Credentials.UserName, StringComparison.OrdinalIgnoreCase)).ToList();
            known.Add(new CredentialsAndIdentity { Credentials = new Credentials(user.Credentials.UserName, _cryptoHashFunction.HashPassword(user.Credentials.Password)), Identity = user.Identity });
            _cacheService.StoreKnownCredentials(known);
        }
    }
}
