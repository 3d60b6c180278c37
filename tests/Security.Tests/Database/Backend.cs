/*
 * Gives each database product the tests run on one abstract shape: a connection factory,
 * repository factories that wrap a connection the caller supplies, and a MigrationManager built
 * over such a connection. MySqlBackend drops and recreates its database in its constructor, so
 * each new instance starts from an empty database. SqlServerBackend instead points at a temp file
 * path that is new for each instance. Tests construct a backend, call Connect, and pass that
 * connection to Migrations or to a repository factory.
 */
using System;
using System.Data;
using MigrationManager;
using MySqlConnector;
using Velvelin.Authentication.Data;
using Velvelin.Authentication.Data.Migrations.Common;
using SqlServerStandIn;
using MySql = Velvelin.Authentication.Data.MySql;
using SqlServer = Velvelin.Authentication.Data.SqlServer;

namespace Security.Tests.Database
{
    /// <summary>
    /// One database product as the tests see it: an empty database to start from, connections to
    /// it, and the repositories written for it.
    /// </summary>
    public abstract class Backend
    {
        /// <summary>
        /// Passed to the MigrationManager that Migrations builds, alongside the repositories of the
        /// same subclass.
        /// </summary>
        public abstract DbProviderType Provider { get; }

        /// <summary>
        /// The shown subclasses return a new, unopened connection on every call, and the caller
        /// opens and disposes it.
        /// </summary>
        public abstract IDbConnection Connect();

        public abstract IIdentityRepository IdentityRepository(IDbConnection connection);

        public abstract IOrganisationRepository OrganisationRepository(IDbConnection connection);

        public abstract IRoleRepository RoleRepository(IDbConnection connection);

        public abstract IPasswordResetTokenRepository PasswordResetTokenRepository(IDbConnection connection);

        /// <summary>
        /// The resolver defaults to AssemblyResolver. Migrations are looked up in the assembly that
        /// holds MigrationData, and the applied-migration history is kept through a
        /// MigrationRepository given the name "Velvelin".
        /// </summary>
        public MigrationManager.MigrationManager Migrations(IDbConnection connection, IAssemblyResolver resolver = null)
        {
            return new MigrationManager.MigrationManager(resolver ?? new AssemblyResolver(), new MigrationRepository(connection, "Velvelin"), Provider, typeof(MigrationData).Assembly.Location);
        }
    }

    public class MySqlBackend : Backend
    {
        /// <summary>
        /// The VELVELIN_MYSQL_CONNECTION environment variable wins, and the literal is used only
        /// when it is unset.
        /// </summary>
        private readonly string _connectionString = Environment.GetEnvironmentVariable("VELVELIN_MYSQL_CONNECTION")
            ?? "Server=127.0.0.1;Port=3306;Database=velvelin_test;User ID=velvelin;Password=velvelin";

        public MySqlBackend()
        {
            // The database name is kept and then blanked in a copy of the string, so the server
            // can be reached before that database exists.
            var builder = new MySqlConnectionStringBuilder(_connectionString);
            var database = builder.Database;
            builder.Database = "";
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                // Dropping first and then creating leaves an empty database whether or not an
                // earlier run left one behind.
                using (var command = new MySqlCommand($"DROP DATABASE IF EXISTS `{database}`; CREATE DATABASE `{database}`;", connection))
                    command.ExecuteNonQuery();
            }
        }

        public override DbProviderType Provider => DbProviderType.MySql;

        public override IDbConnection Connect() => new MySqlConnection(_connectionString);

        public override IIdentityRepository IdentityRepository(IDbConnection connection) => new MySql.IdentityRepository(connection);

        public override IOrganisationRepository OrganisationRepository(IDbConnection connection) => new MySql.OrganisationRepository(connection);

        public override IRoleRepository RoleRepository(IDbConnection connection) => new MySql.RoleRepository(connection);

        public override IPasswordResetTokenRepository PasswordResetTokenRepository(IDbConnection connection) => new MySql.PasswordResetTokenRepository(connection);
    }

    /// <summary>
    /// SQL Server's repositories and migrations on the SQLite stand-in, a new file per test.
    /// </summary>
    public class SqlServerBackend : Backend
    {
        /// <summary>
        /// A GUID-named file in the temp directory, so each backend instance, and so each test,
        /// gets a database nobody else has used.
        /// </summary>
        private readonly string _connectionString = $"Data Source={System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"velvelin-{Guid.NewGuid()}.db")}";

        public override DbProviderType Provider => DbProviderType.SqlServer;

        public override IDbConnection Connect() => new SqlServerConnection(_connectionString);

        public override IIdentityRepository IdentityRepository(IDbConnection connection) => new SqlServer.IdentityRepository(connection);

        public override IOrganisationRepository OrganisationRepository(IDbConnection connection) => new SqlServer.OrganisationRepository(connection);

        public override IRoleRepository RoleRepository(IDbConnection connection) => new SqlServer.RoleRepository(connection);

        public override IPasswordResetTokenRepository PasswordResetTokenRepository(IDbConnection connection) => new SqlServer.PasswordResetTokenRepository(connection);
    }
}
