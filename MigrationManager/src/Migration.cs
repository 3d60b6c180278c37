/*
 * Base for every migration: Id defaults to the concrete class name, and Up and Down run inside the
 * caller's transaction.
 */
using System.Data;
using System.Runtime.CompilerServices;

namespace MigrationManager
{
    public abstract class Migration
    {
        protected string _id;

        protected Migration()
        {
            _id = this.GetType().Name;
        }

        public virtual string Id { get => _id; }

        public abstract MigrationResult Up(IDbTransaction transaction);

        public abstract MigrationResult Down(IDbTransaction transaction);

        protected MigrationResult BuildResult(int rowsAffected, [CallerMemberName] string callerName = "")
        {
            // Zero or negative counts mean failure, e.g. Up returning BuildResult(0) gives Success
            // false and "Up - 0 rows affected".
            return new MigrationResult(rowsAffected > 0, rowsAffected > 0 ? "" : $"{callerName} - {rowsAffected} rows affected");
        }
    }
}
