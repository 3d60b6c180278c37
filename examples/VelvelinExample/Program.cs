/*
 * Console walk-through against MySQL: runs the migration manager over the assembly that holds
 * MigrationData, registers the MySQL repositories and the managers as singletons over one
 * connection, then creates a newly named organisation with an identity and tries a wrong and then
 * a right password.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MigrationManager;
using MySqlConnector;
using Velvelin.Authentication;
using Velvelin.Authentication.Data;
using Velvelin.Authentication.Data.Migrations.Common;
using Velvelin.Authentication.Data.MySql;
using Velvelin.DependencyInjection;

namespace VelvelinExample
{
    /// <summary>
    /// Shows how the Velvelin libraries join: migrations, then the MySQL repositories and the
    /// managers from the container, then an organisation with its first identity signing in.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // VELVELIN_MYSQL_CONNECTION, when set, replaces the local default connection string.
            var connectionString = Environment.GetEnvironmentVariable("VELVELIN_MYSQL_CONNECTION")
                ?? "Server=127.0.0.1;Port=3306;Database=velvelin_test;User ID=velvelin;Password=velvelin";
            var connection = new MySqlConnection(connectionString);

            var migrationManager = new MigrationManager.MigrationManager(new AssemblyResolver(), new MigrationRepository(connection, "Velvelin"), DbProviderType.MySql, typeof(MigrationData).Assembly.Location);
            migrationManager.MigrationEvent += (sender, e) => Console.WriteLine(e.Message);
            // Migrations run before anything is registered, so the repositories below work against
            // the migrated schema.
            migrationManager.UpdateMigrations();

            // The container hands out this same connection instance wherever IDbConnection is
            // resolved.
            DependencyContainer.RegisterSingleton<IDbConnection>(() => connection);
            DependencyContainer.RegisterSingleton<IIdentityRepository, IdentityRepository>();
            DependencyContainer.RegisterSingleton<IOrganisationRepository, OrganisationRepository>();
            DependencyContainer.RegisterSingleton<ICryptoHashFunction, StandardCryptoHashFunction>();
            DependencyContainer.RegisterSingleton<IPasswordComplexityChecker, StandardPasswordComplexityChecker>();
            DependencyContainer.RegisterSingleton<IEmailValidator, EmailValidator>();
            DependencyContainer.RegisterSingleton<IIdentityManager, IdentityManager>();
            DependencyContainer.RegisterSingleton<IOrganisationManager, OrganisationManager>();
            DependencyContainer.RegisterSingleton<ISignInManager, SignInManager>();

            // The UTC time to the second makes the organisation name and email differ between runs
            // at least a second apart.
            var suffix = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
            var email = $"owner{suffix}@example.com";
            // The identity gets the fixed AdminRoleId from MigrationData, and "Example123" is the
            // password that the right sign-in below uses.
            var created = DependencyContainer.Resolve<IOrganisationManager>().CreateWithIdentity($"Example {suffix}", true, email, "Example123", "Owner", new List<Guid> { MigrationData.AdminRoleId });
            Console.WriteLine($"Create organisation with identity {email}: {created.Status} {created.Message}");

            var signInManager = DependencyContainer.Resolve<ISignInManager>();
            Console.WriteLine($"Sign in with a wrong password: {signInManager.PasswordSignIn(email, "Wrong123").Status}");
            var signIn = signInManager.PasswordSignIn(email, "Example123");
            // ?. prints empty text when the sign-in gives no identity.
            Console.WriteLine($"Sign in with the right password: {signIn.Status} as {signIn.Identity?.DisplayName} of {signIn.Identity?.Organisation.DisplayName}");
        }
    }
}
