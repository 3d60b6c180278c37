/*
 * Checks an email and password against the stored hash and reports a SignInStatus, optionally
 * locking an identity after repeated wrong passwords. The enabled, organisation and locked checks
 * run only after the password matches, so a wrong password always gives Failed.
 */
using Velvelin.Authentication.Data;
using Velvelin.Authentication.Results;
using System;

namespace Velvelin.Authentication
{
	public class SignInManager : ISignInManager, IDisposable
	{
		private IIdentityRepository _identityRepository;
		private ICryptoHashFunction _cryptoHashFunction;

		public SignInManager(IIdentityRepository identityRepository, ICryptoHashFunction cryptoHashFunction)
		{
			_identityRepository = identityRepository;
			_cryptoHashFunction = cryptoHashFunction;
		}

		/// <summary>
		/// Both lockout settings are read only in IncrementLockoutForUserName; while the flag is
		/// false, wrong passwords are not counted.
		/// </summary>
		public bool LockoutOnFailedPasswordsEnabled { get; set; }

		public int LockoutOnFailedPasswordsCount { get; set; }

		public SignInResult PasswordSignIn(string email, string password)
		{
			IIdentity user = null;
			var signInStatus = SignInStatus.Failed;
			var emailAddress = email?.ToLowerInvariant();

			// A blank email or an empty password skips all lookups and returns Failed; a password
			// made only of spaces is still checked against the hash.
			if (!String.IsNullOrWhiteSpace(email) && !String.IsNullOrEmpty(password))
			{
				// Get the password hash - if we don't have one, then they don't have an account
				var passwordHash = _identityRepository.GetPasswordHashForUser(emailAddress);
				if (String.IsNullOrEmpty(passwordHash))
					signInStatus = SignInStatus.Failed;
				else
				{
					// Now validate the password they gave us
					if (_cryptoHashFunction.ValidatePasswordHash(password, passwordHash))
					{
						user = _identityRepository.GetByEmail(emailAddress);

						// A disabled identity or a disabled organisation takes precedence over a
						// lockout.
						if (user.IsEnabled == false || user.Organisation.IsEnabled == false)
							signInStatus = SignInStatus.AccountDisabled;
						else if (user.IsLocked)
							signInStatus = SignInStatus.AccountLockedOut;
						else
						{
							// A successful sign-in resets the failed-attempt count.
							_identityRepository.ResetLockOutCount(user.Id);
							signInStatus = SignInStatus.Success;
						}
					}
					else
					{
						IncrementLockoutForUserName(emailAddress);
					}
				}
			}
			return new SignInResult() { Identity = (signInStatus == SignInStatus.Success) ? user : null, Status = signInStatus };
		}

		private void IncrementLockoutForUserName(string email)
		{
			if (LockoutOnFailedPasswordsEnabled)
			{
				var emailAddress = email.ToLowerInvariant();

				var user = _identityRepository.GetByEmail(emailAddress);

				if (user != null && !user.IsLocked)
				{
					_identityRepository.IncrementLockOutCount(user.Id);

					// Adds one to the count read before the increment, giving the new count: with
					// a threshold of 3 and a stored count of 2, this failure makes 3 and locks the
					// identity.
					if ((user.LockoutCount + 1) >= LockoutOnFailedPasswordsCount)
					{
						_identityRepository.UpdateIsLocked(user.Id, true);
					}
				}
			}
		}

		public void Dispose()
		{
			_identityRepository = null;
		}
	}
}
