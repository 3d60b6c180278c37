/*
 * Loads a migration assembly from a file and returns one instance of each concrete type in it that
 * matches the base class for the chosen database provider, sorted by Id. DiscoverMigrations makes
 * the path absolute and picks the provider's base class first, so an unknown provider throws even
 * when the file is missing. It then loads the file and hands the assembly to
 * GetMigrationsFromAssembly, which filters types through DoesTypeSupportInterface and creates the
 * instances. A missing file, an unknown provider, or an assembly with no matching types each ends
 * in an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace MigrationManager
{
    public class AssemblyResolver : IAssemblyResolver
    {
        public IList<Migration> DiscoverMigrations(string migrationAssemblyPath, DbProviderType dbProviderType)
        {
            var fullPath = Path.GetFullPath(migrationAssemblyPath);

            var migrationType = GetClassForDbProviderType(dbProviderType);

            if (File.Exists(fullPath))
            {
                var migrationAssembly = Assembly.LoadFile(fullPath);

                return GetMigrationsFromAssembly(migrationAssembly, migrationType);
            }
            else
                throw new FileNotFoundException($"Migration assembly file '{fullPath}' not found.");
        }

        private Type GetClassForDbProviderType(DbProviderType dbProviderType)
        {
            switch (dbProviderType)
            {
                case DbProviderType.SqlServer:
                    return typeof(SqlServerMigration);
                case DbProviderType.MySql:
                    return typeof(MySqlMigration);
                // Only the two enum members are mapped, so any other value, such as a cast
                // integer, lands here.
                default:
                    throw new Exception($"Database type '{dbProviderType}' not recognised.");
            }
        }

        private IList<Migration> GetMigrationsFromAssembly(Assembly migrationAssembly, Type migrationType)
        {
            // Excluding abstract types keeps SqlServerMigration and MySqlMigration themselves out,
            // since IsAssignableFrom matches a type against itself.
            var supportedTypes = migrationAssembly.GetTypes().Where((type) => !type.IsAbstract && DoesTypeSupportInterface(type, migrationType));

            var migrations = new List<Migration>();

            foreach (var supportedType in supportedTypes)
            {
                // Abstract bases are passed over; every other matching type needs a public
                // parameterless constructor, or CreateInstance throws.
                migrations.Add((Migration)Activator.CreateInstance(supportedType));
            }

            if (!migrations.Any())
            {
                throw new ApplicationException($"No migrations of type {migrationType} discovered in assembly {migrationAssembly.FullName} ({migrationAssembly.Location}).");
            }

            // Ordering uses the default string comparer on Id, and Id defaults to the class name.
            return migrations.OrderBy((m) => m.Id).ToList();
        }
        
        /// <summary>
        /// desiredInterface can be a class here; IsAssignableFrom then matches any subclass. The
        /// second test matches types implementing a closed generic interface built from
        /// desiredInterface.
        /// </summary>
        private bool DoesTypeSupportInterface(Type type, Type desiredInterface)
        {
            // Check if actual type implements our interface.
            if (desiredInterface.IsAssignableFrom(type))
                return true;

            // Check if any implemented generic interface is defined by our interface.
            if (type.GetInterfaces().Any((i) => i.IsGenericType && i.GetGenericTypeDefinition() == desiredInterface))
                return true;

            return false;
        }
    }
}
