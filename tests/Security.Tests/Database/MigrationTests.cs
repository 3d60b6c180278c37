/*
 * Runs the auth migrations through MigrationManager against a backend chosen by a subclass, then
 * checks the history table, the seed data and the schema after updates, a downgrade and a failing
 * run. Each Run builds a fresh manager and copies its MigrationEvent messages into _messages, so
 * assertions can match the manager's report text. xUnit makes a new test-class instance per test,
 * so each test gets a new backend and so an emptied MySQL database or a new SQLite file.
 * AssemblyResolverTests separately checks which types discovery returns from this assembly.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using MigrationManager;
using Velvelin.Authentication.Data.Migrations.Common;
using Xunit;

namespace Security.Tests.Database
{
    /// <summary>
    /// The auth migrations through MigrationManager, run on each backend by a subclass.
    /// </summary>
    public abstract class MigrationTests
    {
        private readonly Backend _backend;
        /// <summary>
        /// Collects messages across every Run in one test; only an explicit Clear empties it.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        protected MigrationTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Each call uses a new manager on a new connection. When update is true, downgradeTo is
        /// ignored, and the manager's bool result is returned unchanged.
        /// </summary>
        private bool Run(bool update, string downgradeTo = null, IAssemblyResolver resolver = null)
        {
            var manager = _backend.Migrations(_backend.Connect(), resolver);
            manager.MigrationEvent += (sender, e) => _messages.Add(e.Message);
            return update ? manager.UpdateMigrations() : manager.DowngradeMigrations(downgradeTo);
        }

        private IDbConnection Open()
        {
            var connection = _backend.Connect();
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Sorted by name, so the _NNN prefixes put the history in the order the migrations were
        /// applied.
        /// </summary>
        private static string[] History(IDbConnection connection)
        {
            return connection.Query<string>("SELECT Migration FROM VelvelinMigrations ORDER BY Migration").ToArray();
        }

        [Fact]
        public void AppliesEveryMigrationOnceWithItsSeedData()
        {
            // On an empty database the first update applies all three known migrations.
            Assert.True(Run(update: true));
            Assert.Contains("Applied 3 migrations.", _messages);

            using (var connection = Open())
            {
                Assert.Equal(new[] { "_001_InitialMigration", "_002_AvatarRevision", "_003_OrganisationLogo" }, History(connection));

                var roles = _backend.RoleRepository(connection).GetAll().ToDictionary(r => r.Id, r => r.Name);
                Assert.Equal("User", roles[MigrationData.UserRoleId]);
                Assert.Equal("Administrator", roles[MigrationData.AdminRoleId]);
                Assert.Equal("System Administrator", roles[MigrationData.SystemAdminRoleId]);

                var admin = _backend.IdentityRepository(connection).GetByEmail("admin@auth.web");
                Assert.Equal("Administration", admin.Organisation.DisplayName);
                Assert.True(admin.IsEnabled && admin.Organisation.IsEnabled && !admin.IsLocked);
                Assert.Equal(new[] { MigrationData.SystemAdminRoleId }, admin.Roles.Select(r => r.Id));
                Assert.Equal(MigrationData.GetAdminAvatar(), admin.AvatarContent);
                Assert.Equal("image/png", admin.AvatarContentType);
            }

            // The second update must find nothing left to apply, and clearing keeps the check to
            // that run's own messages.
            _messages.Clear();
            Assert.True(Run(update: true));
            Assert.Contains("Applied 0 migrations.", _messages);
        }

        [Fact]
        public void DowngradeRemovesNewestDownToTheNamedMigrationAndUpdateRestoresThem()
        {
            Run(update: true);

            // Downgrading to _002_AvatarRevision undoes _003 and then _002 itself, which leaves
            // only _001 in the history.
            Assert.True(Run(update: false, downgradeTo: "_002_AvatarRevision"));

            using (var connection = Open())
            {
                Assert.Equal(new[] { "_001_InitialMigration" }, History(connection));
                // Both columns came from the undone migrations, so selecting them must fail; any
                // exception type is accepted because the providers raise different ones.
                Assert.ThrowsAny<System.Exception>(() => connection.Query("SELECT AvatarRevision FROM Identity"));
                Assert.ThrowsAny<System.Exception>(() => connection.Query("SELECT LogoRevision FROM Organisation"));
            }

            Assert.True(Run(update: true));
            // The two undone migrations are reapplied, and the organisation row that already
            // existed reads 0 in the re-added LogoRevision column.
            Assert.Contains("Applied 2 migrations.", _messages);
            using (var connection = Open())
            {
                Assert.Equal(3, History(connection).Length);
                Assert.Equal(0, connection.ExecuteScalar<int>("SELECT MAX(LogoRevision) FROM Organisation"));
            }
        }

        [Fact]
        public void FailingMigrationRollsTheRunBackAndIsReported()
        {
            Run(update: true);

            // The resolver adds _004_Failing after the three applied migrations, so it is the only
            // one to run, and its failure makes Run return false.
            Assert.False(Run(update: true, resolver: new ResolverWithFailingMigration()));

            Assert.Contains("Failed to apply migration '_004_Failing'. Rolling back.", _messages);
            // The manager indents the reason by four spaces under the failure line.
            Assert.Contains("    Reason: renamed, then refused", _messages);
            // The transaction is begun and an entry added, but the repository is disposed without
            // a commit, and the History check below expects that entry to be absent.
            using (var repository = new MigrationRepository(_backend.Connect(), "Velvelin"))
            {
                repository.BeginTransaction();
                repository.AddAppliedMigration("_004_Interrupted");
            }
            using (var connection = Open())
            {
                Assert.Equal(3, History(connection).Length);
                // The rename made inside the failed migration's transaction must not survive.
                Assert.Equal("Administration", connection.ExecuteScalar<string>("SELECT DisplayName FROM Organisation"));
            }
        }

        /// <summary>
        /// Keeps the default discovery for the real assembly and appends the failing migration to
        /// its list.
        /// </summary>
        private class ResolverWithFailingMigration : IAssemblyResolver
        {
            public IList<Migration> DiscoverMigrations(string migrationAssemblyPath, DbProviderType dbProviderType)
            {
                var migrations = new AssemblyResolver().DiscoverMigrations(migrationAssemblyPath, dbProviderType);
                migrations.Add(new _004_Failing());
                return migrations;
            }
        }

        /// <summary>
        /// Up changes data inside the run's transaction before it reports failure, so the test can
        /// see that the change is rolled back.
        /// </summary>
        private class _004_Failing : Migration
        {
            public override MigrationResult Up(IDbTransaction transaction)
            {
                transaction.Connection.Execute("UPDATE Organisation SET DisplayName = 'Renamed'", transaction: transaction);
                return new MigrationResult(false, "renamed, then refused");
            }

            public override MigrationResult Down(IDbTransaction transaction)
            {
                return new MigrationResult(true);
            }
        }
    }

    public class AssemblyResolverTests
    {
        /// <summary>
        /// An abstract layer between MySqlMigration and a concrete migration, which discovery must
        /// not try to create.
        /// </summary>
        public abstract class MigrationWithHelpers : MySqlMigration
        {
            public override MigrationResult Down(IDbTransaction transaction) => new MigrationResult(true);
        }

        public class _001_FromHelpers : MigrationWithHelpers
        {
            public override MigrationResult Up(IDbTransaction transaction) => new MigrationResult(true);
        }

        [Fact]
        public void DiscoveryPassesOverAnAbstractBaseOfTheProvidersMigrations()
        {
            // Searches this test assembly itself for MySql migrations. Expecting exactly one id
            // means that neither the abstract base nor _004_Failing, which derives directly from
            // Migration, may be returned.
            var migrations = new AssemblyResolver().DiscoverMigrations(typeof(AssemblyResolverTests).Assembly.Location, DbProviderType.MySql);

            Assert.Equal(new[] { "_001_FromHelpers" }, migrations.Select(m => m.Id));
        }
    }

    /// <summary>
    /// Tests in one xUnit collection never run in parallel, and every MySqlBackend recreates the
    /// same database named in the connection string.
    /// </summary>
    [Collection("MySql")]
    public class MySqlMigrationTests : MigrationTests
    {
        public MySqlMigrationTests() : base(new MySqlBackend())
        {
        }
    }

    /// <summary>
    /// No collection is needed because each instance gets its own SQLite file.
    /// </summary>
    public class SqlServerMigrationTests : MigrationTests
    {
        public SqlServerMigrationTests() : base(new SqlServerBackend())
        {
        }
    }
}
