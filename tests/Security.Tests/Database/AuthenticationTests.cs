using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ApplicationUtils;
using Velvelin.Authentication;
using Velvelin.Authentication.Data;
using Velvelin.Authentication.Data.Migrations.Common;
using Velvelin.Authentication.Results;
using Xunit;

namespace Security.Tests.Database
{
    /// <summary>
    /// Velvelin's managers over one backend's repositories on a freshly migrated database.
    /// </summary>
    public abstract class AuthenticationTests : IDisposable
    {
        private const string Password = "Secret123";
        private readonly IDbConnection _connection;
        private readonly IIdentityRepository _identities;
        private readonly IdentityManager _identityManager;
        private readonly OrganisationManager _organisationManager;
        private readonly RoleManager _roleManager;
        private readonly SignInManager _signInManager;
        private readonly PasswordResetManager _passwordResetManager;
        private readonly Guid _organisationId;

        protected AuthenticationTests(Backend backend)
        {
            _connection = backend.Connect();
            Assert.True(backend.Migrations(_connection).UpdateMigrations());
            _identities = backend.IdentityRepository(_connection);
            var organisations = backend.OrganisationRepository(_connection);
            var hashFunction = new StandardCryptoHashFunction();
            _identityManager = new IdentityManager(_identities, organisations, hashFunction, new StandardPasswordComplexityChecker(), new EmailValidator());
            _organisationManager = new OrganisationManager(organisations, _identityManager);
            _roleManager = new RoleManager(backend.RoleRepository(_connection));
            // Lockout is switched on at three failed passwords, the limit the lockout test counts
            // against. This manager and the identity manager share one hash function instance.
            _signInManager = new SignInManager(_identities, hashFunction) { LockoutOnFailedPasswordsEnabled = true, LockoutOnFailedPasswordsCount = 3 };
            _passwordResetManager = new PasswordResetManager(_identities, backend.PasswordResetTokenRepository(_connection));
            // Create gives the new organisation's Id only through EntityCreationResult, hence the
            // cast.
            _organisationId = ((EntityCreationResult)_organisationManager.Create("Acme", true)).Id;
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        private ActionResult Create(string email, string password = Password, string displayName = "Jo", Guid? roleId = null, Guid? organisationId = null)
        {
            // Defaults to the User role and the Acme organisation, so tests name only what they
            // vary.
            return _identityManager.Create(email, password, displayName, new List<Guid> { roleId ?? MigrationData.UserRoleId }, organisationId ?? _organisationId);
        }

        private Guid CreateIdentity(string email = "jo@acme.test")
        {
            return Assert.IsType<EntityCreationResult>(Create(email)).Id;
        }

        private static void AssertOutOfRange(string argument, ActionResult result)
        {
            Assert.Equal(ActionStatus.Failure, result.Status);
            // Checks both the Failure status and which argument the manager blamed.
            Assert.Equal(argument, Assert.IsType<ArgumentOutOfRangeResult>(result).Argument);
        }

        [Fact]
        public void CreateIdentityStoresTheLowerCasedEmailAndOnlyTheHash()
        {
            // The mixed-case address is stored lower-cased. The upper-case lookup finds it, and
            // the stored hash differs from the password yet validates against it.
            var id = CreateIdentity("Jo@Acme.test");

            Assert.Equal(id, _identityManager.GetByEmail("JO@ACME.TEST").Id);
            var hash = _identities.GetPasswordHashForUser("jo@acme.test");
            Assert.NotEqual(Password, hash);
            Assert.True(new StandardCryptoHashFunction().ValidatePasswordHash(Password, hash));
        }

        [Fact]
        public void CreateIdentityChecksItsInputInOrder()
        {
            CreateIdentity();

            // Each call has one argument that fails first, which shows the order email, password,
            // displayName, roleIds. A blank email is blamed before the blank password, and a blank
            // password before the blank display name.
            AssertOutOfRange("email", _identityManager.Create(" ", "", "", null, _organisationId));
            AssertOutOfRange("email", _identityManager.Create(null, "", "", null, _organisationId));
            AssertOutOfRange("password", _identityManager.Create("new@acme.test", " ", "", null, _organisationId));
            AssertOutOfRange("displayName", _identityManager.Create("new@acme.test", Password, " ", null, _organisationId));
            AssertOutOfRange("roleIds", _identityManager.Create("new@acme.test", Password, "New", new List<Guid>(), _organisationId));
            // The format and complexity checks come after the blank checks, and email is still
            // checked before password.
            AssertOutOfRange("email", Create("not an address", "weak"));
            AssertOutOfRange("password", Create("new@acme.test", "weak"));
            AssertOutOfRange("password", Create("new@acme.test", "New@acme.test1"));
            AssertOutOfRange("email", Create("JO@acme.test"));
            AssertOutOfRange("organisationId", Create("new@acme.test", organisationId: Guid.NewGuid()));
        }

        [Fact]
        public void CreateIdentityThatFailsLeavesNoIdentity()
        {
            // An unknown role passes the argument checks and fails in the data layer. No identity
            // row may remain.
            var result = Create("new@acme.test", roleId: Guid.NewGuid());

            Assert.IsType<DataLayerResult>(result);
            Assert.Equal("Could not create identity: Specified role not found", result.Message);
            Assert.Null(_identityManager.GetByEmail("new@acme.test"));

            // Called directly, the repository is expected to throw on an unknown organisation. The
            // final create of the same email shows that neither failure left a row behind.
            Assert.ThrowsAny<Exception>(() => _identities.Create("new@acme.test", "hash", "New", new List<Guid> { MigrationData.UserRoleId }, Guid.NewGuid()));
            Assert.Null(_identityManager.GetByEmail("new@acme.test"));
            CreateIdentity("new@acme.test");
        }

        [Fact]
        public void LooksUpIdentities()
        {
            var id = CreateIdentity();

            var identity = _identityManager.GetById(id);
            Assert.Equal("jo@acme.test", identity.Email);
            Assert.Equal("Acme", identity.Organisation.DisplayName);
            Assert.Equal(new[] { "User" }, identity.Roles.Select(r => r.Name));
            // Unknown or empty ids, and a null email, give null.
            Assert.Null(_identityManager.GetById(Guid.NewGuid()));
            Assert.Null(_identityManager.GetById(Guid.Empty));
            Assert.Null(_identityManager.GetByEmail(null));
            Assert.Equal("Jo", _identityManager.GetAvatarById(id).DisplayName);
            // Two users: the one created here plus the seeded admin. Only this one belongs to
            // Acme.
            Assert.Equal(2, _identityManager.GetAllUsers().Count);
            Assert.Equal(new[] { id }, _identityManager.GetAllUsersForOrganisation(_organisationId).Select(e => e.Id));
        }

        [Fact]
        public void ChangesAnIdentity()
        {
            var id = CreateIdentity();

            Assert.Equal(ActionStatus.Success, _identityManager.UpdateDisplayName(id, "Joanna").Status);
            // UpdatePassword applies the same complexity rules as Create.
            AssertOutOfRange("password", _identityManager.UpdatePassword(id, "weak"));
            Assert.Equal(ActionStatus.Success, _identityManager.UpdatePassword(id, "Changed456").Status);
            Assert.Equal(ActionStatus.Success, _identityManager.UpdateIsEnabled(id, false).Status);
            Assert.Equal(ActionStatus.Success, _identityManager.UpdateIsLockedOut(id, true).Status);

            var identity = _identityManager.GetById(id);
            Assert.Equal("Joanna", identity.DisplayName);
            Assert.True(new StandardCryptoHashFunction().ValidatePasswordHash("Changed456", _identities.GetPasswordHashForUser("jo@acme.test")));
            Assert.False(identity.IsEnabled);
            Assert.True(identity.IsLocked);

            // Raising the count before ResetLockedOut shows that the reset clears both the lock
            // flag and the count, to 0.
            _identities.IncrementLockOutCount(id);
            Assert.Equal(ActionStatus.Success, _identityManager.ResetLockedOut(id).Status);
            identity = _identityManager.GetById(id);
            Assert.False(identity.IsLocked);
            Assert.Equal(0, identity.LockoutCount);
        }

        [Fact]
        public void AvatarChangesRaiseItsRevision()
        {
            var id = CreateIdentity();

            // An empty array is refused, while null content with a null type, further down, clears
            // the avatar and is accepted.
            AssertOutOfRange("avatarContent", _identityManager.UpdateAvatar(id, new byte[0], "image/png"));
            _identityManager.UpdateAvatar(id, new byte[] { 1, 2 }, "image/png");
            _identityManager.UpdateAvatar(id, new byte[] { 3 }, "image/gif");

            var identity = _identityManager.GetById(id);
            Assert.Equal(new byte[] { 3 }, identity.AvatarContent);
            Assert.Equal("image/gif", _identityManager.GetAvatarById(id).AvatarContentType);
            // After two accepted updates the revision is 2, and the last content and type are
            // kept.
            Assert.Equal(2, identity.AvatarRevision);

            Assert.Equal(ActionStatus.Success, _identityManager.UpdateAvatar(id, null, null).Status);
            Assert.Null(_identityManager.GetAvatarById(id).AvatarContent);
        }

        [Fact]
        public void UnknownOrEmptyIdsAreReportedOnTheId()
        {
            var missing = Guid.NewGuid();

            // Each of these id-taking calls, across the three managers, blames "id" for an id with
            // no row, even where other arguments are null. Guid.Empty is treated the same way.
            AssertOutOfRange("id", _identityManager.Delete(missing));
            AssertOutOfRange("id", _identityManager.UpdateDisplayName(missing, "Jo"));
            AssertOutOfRange("id", _identityManager.UpdatePassword(missing, "Changed456"));
            AssertOutOfRange("id", _identityManager.UpdateIsEnabled(missing, true));
            AssertOutOfRange("id", _identityManager.UpdateIsLockedOut(missing, true));
            AssertOutOfRange("id", _identityManager.ResetLockedOut(missing));
            AssertOutOfRange("id", _identityManager.UpdateAvatar(missing, null, null));
            AssertOutOfRange("id", _organisationManager.Delete(missing));
            AssertOutOfRange("id", _organisationManager.UpdateDisplayName(missing, "Other", false));
            AssertOutOfRange("id", _organisationManager.UpdateIsEnabled(missing, true));
            AssertOutOfRange("id", _organisationManager.UpdateLogo(missing, null, null));
            AssertOutOfRange("id", _roleManager.Remove(missing));
            AssertOutOfRange("id", _identityManager.Delete(Guid.Empty));
            AssertOutOfRange("id", _organisationManager.Delete(Guid.Empty));
        }

        [Fact]
        public void DeletesAnIdentityWithItsRoles()
        {
            var id = CreateIdentity();
            // A reset token is made first so the delete can be seen removing it too.
            _passwordResetManager.CreatePasswordResetToken(id);

            Assert.Equal(ActionStatus.Success, _identityManager.Delete(id).Status);

            Assert.Null(_identityManager.GetById(id));
            Assert.Null(_passwordResetManager.GetPasswordResetToken(id));
            // The User role can be removed only when no identity holds it, as ManagesRoles shows.
            // So this proves the deleted identity's role link went with it, and that the seeded
            // admin does not hold User.
            Assert.Equal(ActionStatus.Success, _roleManager.Remove(MigrationData.UserRoleId).Status);
        }

        [Fact]
        public void GivesAndTakesRoles()
        {
            var id = CreateIdentity();

            Assert.Equal(ActionStatus.Success, _identityManager.AssignRoleToIdentity(id, MigrationData.AdminRoleId).Status);
            // Assigning a role the identity already has still succeeds, and the role is not added
            // twice: the identity ends with two roles, User and Admin.
            Assert.Equal(ActionStatus.Success, _identityManager.AssignRoleToIdentity(id, MigrationData.AdminRoleId).Status);
            Assert.Equal(2, _identityManager.GetById(id).Roles.Count);
            Assert.Equal("Could not assign role to identity: Specified role not found", _identityManager.AssignRoleToIdentity(id, Guid.NewGuid()).Message);

            Assert.Equal(ActionStatus.Success, _identityManager.RemoveRoleFromIdentity(id, MigrationData.AdminRoleId).Status);
            // Removing a role that is already gone also succeeds.
            Assert.Equal(ActionStatus.Success, _identityManager.RemoveRoleFromIdentity(id, MigrationData.AdminRoleId).Status);
            Assert.Equal(new[] { MigrationData.UserRoleId }, _identityManager.GetById(id).Roles.Select(r => r.Id));
        }

        [Fact]
        public void ManagesOrganisations()
        {
            // The constructor already made Acme, so a second Acme is refused. Renaming an
            // organisation to its own name is allowed, but renaming it to Administration is
            // refused.
            AssertOutOfRange("displayName", _organisationManager.Create("Acme", true));
            Assert.Equal(ActionStatus.Success, _organisationManager.UpdateDisplayName(_organisationId, "Acme", true).Status);
            AssertOutOfRange("displayName", _organisationManager.UpdateDisplayName(_organisationId, "Administration", true));
            Assert.Equal(ActionStatus.Success, _organisationManager.UpdateDisplayName(_organisationId, "Acme Ltd", true).Status);
            // Acme Ltd, now the first organisation's name, is accepted when the second argument is
            // false. With the seeded organisation that makes three.
            Assert.Equal(ActionStatus.Success, _organisationManager.Create("Acme Ltd", false).Status);
            Assert.Equal(3, _organisationManager.GetAll().Count);
            Assert.Equal(ActionStatus.Success, _organisationManager.UpdateIsEnabled(_organisationId, false).Status);

            var organisation = _organisationManager.GetById(_organisationId);
            Assert.Equal("Acme Ltd", organisation.DisplayName);
            Assert.False(organisation.IsEnabled);
        }

        [Fact]
        public void LogoChangesRaiseItsRevision()
        {
            // A blank content type is refused and blamed on logoContent. Two accepted updates then
            // leave revision 2.
            AssertOutOfRange("logoContent", _organisationManager.UpdateLogo(_organisationId, new byte[] { 1 }, " "));
            _organisationManager.UpdateLogo(_organisationId, new byte[] { 1 }, "image/png");
            _organisationManager.UpdateLogo(_organisationId, new byte[] { 2, 3 }, "image/png");

            var logo = _organisationManager.GetLogoById(_organisationId);
            Assert.Equal(new byte[] { 2, 3 }, logo.LogoContent);
            Assert.Equal("image/png", logo.LogoContentType);
            Assert.Equal(2, _organisationManager.GetById(_organisationId).LogoRevision);
        }

        [Fact]
        public void CreatesAnOrganisationWithItsFirstIdentityOrNothing()
        {
            // A weak password fails the identity part, and no Beta organisation may be left: both
            // are made or neither.
            AssertOutOfRange("password", _organisationManager.CreateWithIdentity("Beta", true, "boss@beta.test", "weak", "Boss", new List<Guid> { MigrationData.AdminRoleId }));
            Assert.DoesNotContain(_organisationManager.GetAll(), o => o.DisplayName == "Beta");

            var result = _organisationManager.CreateWithIdentity("Beta", true, "boss@beta.test", Password, "Boss", new List<Guid> { MigrationData.AdminRoleId });

            var organisationId = Assert.IsType<EntityCreationResult>(result).Id;
            // The identity belongs to the organisation whose Id the result returned.
            Assert.Equal("Beta", _identityManager.GetByEmail("boss@beta.test").Organisation.DisplayName);
            Assert.Equal(organisationId, _identityManager.GetByEmail("boss@beta.test").Organisation.Id);
        }

        [Fact]
        public void DeletingAnOrganisationDeletesItsMembers()
        {
            var id = CreateIdentity();
            // A member's token, to show that it goes when the organisation does.
            _passwordResetManager.CreatePasswordResetToken(id);

            Assert.Equal(ActionStatus.Success, _organisationManager.Delete(_organisationId).Status);

            Assert.Null(_organisationManager.GetById(_organisationId));
            Assert.Null(_identityManager.GetById(id));
            Assert.Null(_passwordResetManager.GetPasswordResetToken(id));
            // Identities of other organisations, here the seeded admin, are left in place.
            Assert.NotNull(_identityManager.GetByEmail("admin@auth.web"));
        }

        [Fact]
        public void ManagesRoles()
        {
            Assert.Equal(ActionStatus.Success, _roleManager.Create("Auditor").Status);
            // Role names are unique regardless of case, and blank names are refused. The three
            // seeded roles plus Auditor make four.
            AssertOutOfRange("name", _roleManager.Create("AUDITOR"));
            AssertOutOfRange("name", _roleManager.Create(" "));
            var auditor = _roleManager.GetAll().Single(r => r.Name == "Auditor");
            Assert.Equal(4, _roleManager.GetAll().Count);

            CreateIdentity();
            // A role any identity holds cannot be removed, and the message gives the reason. An
            // unused role can be removed.
            Assert.Equal("Role is in use", _roleManager.Remove(MigrationData.UserRoleId).Message);
            Assert.Equal(ActionStatus.Success, _roleManager.Remove(auditor.Id).Status);
            Assert.Equal(3, _roleManager.GetAll().Count);
        }

        [Fact]
        public void SignsInWithAPassword()
        {
            var id = CreateIdentity();

            // The email is matched regardless of case at sign-in too.
            var result = _signInManager.PasswordSignIn("JO@acme.test", Password);

            Assert.Equal(SignInStatus.Success, result.Status);
            Assert.Equal(id, result.Identity.Id);
        }

        [Fact]
        public void LocksOutAfterTheSetCountOfConsecutiveWrongPasswords()
        {
            var id = CreateIdentity();

            // Two failures raise the count to 2, below the limit of 3, and a correct password then
            // resets it to 0.
            _signInManager.PasswordSignIn("jo@acme.test", "Wrong1");
            _signInManager.PasswordSignIn("jo@acme.test", "Wrong2");
            Assert.Equal(2, _identityManager.GetById(id).LockoutCount);
            Assert.Equal(SignInStatus.Success, _signInManager.PasswordSignIn("jo@acme.test", Password).Status);
            Assert.Equal(0, _identityManager.GetById(id).LockoutCount);

            // The third consecutive failure still reports Failed. Only the next attempt, even with
            // the right password, reports AccountLockedOut, and it returns no identity.
            for (var i = 0; i < 3; i++)
                Assert.Equal(SignInStatus.Failed, _signInManager.PasswordSignIn("jo@acme.test", "Wrong").Status);

            var locked = _signInManager.PasswordSignIn("jo@acme.test", Password);
            Assert.Equal(SignInStatus.AccountLockedOut, locked.Status);
            Assert.Null(locked.Identity);
        }

        [Fact]
        public void RefusesUnknownDisabledAndDisabledOrganisationAccounts()
        {
            var id = CreateIdentity();
            // An unknown or null email gives the same Failed status as a wrong password.
            Assert.Equal(SignInStatus.Failed, _signInManager.PasswordSignIn("nobody@acme.test", Password).Status);
            Assert.Equal(SignInStatus.Failed, _signInManager.PasswordSignIn(null, Password).Status);

            // A disabled organisation blocks its members with AccountDisabled. Once the
            // organisation is enabled again, disabling the identity itself has the same effect.
            _organisationManager.UpdateIsEnabled(_organisationId, false);
            Assert.Equal(SignInStatus.AccountDisabled, _signInManager.PasswordSignIn("jo@acme.test", Password).Status);

            _organisationManager.UpdateIsEnabled(_organisationId, true);
            _identityManager.UpdateIsEnabled(id, false);
            Assert.Equal(SignInStatus.AccountDisabled, _signInManager.PasswordSignIn("jo@acme.test", Password).Status);
        }

        [Fact]
        public void IssuesAndRemovesPasswordResetTokens()
        {
            var id = CreateIdentity();

            var first = _passwordResetManager.CreatePasswordResetToken(id);
            var second = _passwordResetManager.CreatePasswordResetToken(id);

            // A new token replaces the identity's previous one: the two differ and only the second
            // is returned.
            Assert.NotEqual(first.Token, second.Token);
            Assert.Equal(second.Token, _passwordResetManager.GetPasswordResetToken(id).Token);
            // An unknown identity gets null instead of a token.
            Assert.Null(_passwordResetManager.CreatePasswordResetToken(Guid.NewGuid()));
            Assert.Equal(ActionStatus.Success, _passwordResetManager.RemovePasswordResetToken(id).Status);
            Assert.Null(_passwordResetManager.GetPasswordResetToken(id));
            // Removing when no token is left gives a DataLayerResult.
            Assert.IsType<DataLayerResult>(_passwordResetManager.RemovePasswordResetToken(id));
        }
    }

    /// <summary>
    /// xUnit never runs this class alongside other classes in the MySql collection. The SQL Server
    /// class has no attribute, so it gets a collection of its own.
    /// </summary>
    [Collection("MySql")]
    public class MySqlAuthenticationTests : AuthenticationTests
    {
        public MySqlAuthenticationTests() : base(new MySqlBackend())
        {
        }
    }

    public class SqlServerAuthenticationTests : AuthenticationTests
    {
        public SqlServerAuthenticationTests() : base(new SqlServerBackend())
        {
        }
    }
}
