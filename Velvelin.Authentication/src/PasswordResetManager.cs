/*
 * Issues, reads and removes password reset tokens keyed by identity id. Creation and removal first
 * confirm through the identity repository that the identity exists.
 */
using ApplicationUtils;
using Velvelin.Authentication.Data;
using System;

namespace Velvelin.Authentication
{
	public class PasswordResetManager : IPasswordResetManager
	{
		private IIdentityRepository _identityRepository;
		private IPasswordResetTokenRepository _passwordResetTokenRepository;

		public PasswordResetManager(IIdentityRepository identityRepository, IPasswordResetTokenRepository passwordResetTokenRepository)
		{
			_identityRepository = identityRepository;
			_passwordResetTokenRepository = passwordResetTokenRepository;
		}

		/// <summary>
		/// Returns null rather than a failure result for Guid.Empty or an unknown identity, so
		/// callers must check for null. The result of Remove is ignored, so an identity with no
		/// earlier token can still get one.
		/// </summary>
		public IPasswordResetToken CreatePasswordResetToken(Guid identityId)
		{
			if (identityId == Guid.Empty)
				return null;

			var identity = _identityRepository.GetById(identityId);
			if (identity == null)
				return null;

			// Belt & braces - remove a token if someone has requested one when a token already exists
			_passwordResetTokenRepository.Remove(identityId);

			return _passwordResetTokenRepository.Create(identity.Id);
		}

		/// <summary>
		/// The identity's existence is not checked here; any non-empty id goes straight to the
		/// token repository.
		/// </summary>
		public IPasswordResetToken GetPasswordResetToken(Guid identityId)
		{
			if (identityId == Guid.Empty)
				return null;

			return _passwordResetTokenRepository.Get(identityId);

		}

		/// <summary>
		/// A false from Remove becomes a data layer failure without a repository message.
		/// </summary>
		public ActionResult RemovePasswordResetToken(Guid identityId)
		{
			if (identityId == Guid.Empty)
				return ArgumentOutOfRangeResult.Failure("identityId", "You must specify an identity id");

			var identity = _identityRepository.GetById(identityId);
			if (identity == null)
				return ArgumentOutOfRangeResult.Failure("identityId", "Specified identity is not found");

			if (!_passwordResetTokenRepository.Remove(identityId))
				return DataLayerResult.Failure("Could not remove password reset token");

			return ActionResult.Success();
		}
	}
}
