/*
 * Creates, reads, updates and deletes organisations in SQL Server through Dapper over one
 * IDbConnection, which the constructor opens if it is closed. Delete removes the organisation
 * together with its identities, their role links and their reset tokens inside one transaction.
 * The other methods run single statements. Updates report RecordNotFound when no row changed, and
 * UpdateLogo works out the next logo revision inside its UPDATE statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication.Data.SqlServer
{
    public class OrganisationRepository : IOrganisationRepository
    {
        /// <summary>
        /// Unlike the other repositories here, this class has no Dispose, so the property is never
        /// cleared.
        /// </summary>
        public IDbConnection DbConnection { get; private set; }

        /// <summary>
        /// Opens the connection only when it is Closed; a null argument throws on the State read.
        /// </summary>
        public OrganisationRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            if (dbConnection.State == ConnectionState.Closed)
                dbConnection.Open();
        }

        /// <summary>
        /// The caller supplies the id, which is returned in the result on success; new
        /// organisations start enabled.
        /// </summary>
        public RepositoryCreateResult Create(Guid id, string displayName)
        {
            int result = DbConnection.Execute("INSERT [Organisation] (Id, DisplayName, IsEnabled) VALUES (@id, @displayName, @isEnabled)", new { id, displayName, isEnabled = 1 });
            if (result != 0)
                return new RepositoryCreateResult { Id = id, Status = RepositoryResultStatus.Ok };

            return new RepositoryCreateResult { Status = RepositoryResultStatus.InternalError };
        }

        /// <summary>
        /// Returns null when the id is unknown.
        /// </summary>
        public IOrganisation GetById(Guid id)
        {
            string sql = "SELECT * FROM [Organisation] WHERE [Id] = @id";
            return DbConnection.Query<Organisation>(sql, new { id = id }).FirstOrDefault();
        }

        public IList<IOrganisation> GetAll()
        {
            string sql = "SELECT * FROM [Organisation]";
            return DbConnection.Query<Organisation>(sql).Cast<IOrganisation>().ToList();
        }

        /// <summary>
        /// Deletes in dependency order: first the role links and reset tokens of the organisation's
        /// identities, then those identities, then the organisation. Only the last delete's row
        /// count decides the result. If the organisation row is absent, the rollback restores
        /// everything removed before it, and RecordNotFound is returned.
        /// </summary>
        public RepositoryResult Delete(Guid id)
        {
            using (IDbTransaction transaction = DbConnection.BeginTransaction())
            {
                string sql = "DELETE FROM [IdentityRole] WHERE [IdentityId] IN (SELECT [Id] FROM [Identity] WHERE [OrganisationId] = @id)";
                DbConnection.Execute(sql, new { id }, transaction);

                sql = "DELETE FROM [PasswordResetToken] WHERE [IdentityId] IN (SELECT [Id] FROM [Identity] WHERE [OrganisationId] = @id)";
                DbConnection.Execute(sql, new { id }, transaction);

                sql = "DELETE FROM [Identity] WHERE [OrganisationId] = @id";
                DbConnection.Execute(sql, new { id }, transaction);

                sql = "DELETE FROM [Organisation] WHERE [Id] = @id";
                int result = DbConnection.Execute(sql, new { id }, transaction);
                
                if (result != 0)
                {
                    transaction.Commit();
                    return new RepositoryResult { Status = RepositoryResultStatus.Ok };
                }

                transaction.Rollback();
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            }
        }

        /// <summary>
        /// Matches the display name exactly; if several organisations share it, the first row
        /// returned wins.
        /// </summary>
        public IOrganisation GetByName(string displayName)
        {
            string sql = "SELECT * FROM [Organisation] WHERE [DisplayName] = @displayName";
            return DbConnection.Query<Organisation>(sql, new { displayName }).FirstOrDefault();
        }

        /// <summary>
        /// Reads only the id, name and logo columns, leaving out IsEnabled and LogoRevision;
        /// returns null when the id is unknown.
        /// </summary>
        public IOrganisationLogo GetLogoById(Guid id)
        {
            string sql = "SELECT Id, DisplayName, LogoContent, LogoContentType FROM [Organisation] WHERE [Id] = @id";
            return DbConnection.Query<OrganisationLogo>(sql, new { id = id }).FirstOrDefault();
        }

        public RepositoryResult UpdateDisplayName(Guid id, string displayName)
        {
            string sql = "UPDATE [Organisation] SET [DisplayName] = @displayName WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id, displayName = displayName });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        public RepositoryResult UpdateIsEnabled(Guid id, bool isEnabled)
        {
            string sql = "UPDATE [Organisation] SET [IsEnabled] = @isEnabled WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id, isEnabled = isEnabled});
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        public RepositoryResult UpdateLogo(Guid id, byte[] logoContent, string logoContentType)
        {
            // LogoRevision is derived from the row's current value. A revision of 3 becomes 4,
            // while a NULL revision gives NULL + 1, which COALESCE turns into 0.
            string sql = "UPDATE [Organisation] SET [LogoContent] =  @logoContent, [LogoContentType] = @logoContentType, [LogoRevision] =  \r\n     (SELECT COALESCE(MAX([LogoRevision]) + 1, 0) FROM     \r\n     (SELECT [Id], [LogoRevision] FROM [Organisation]) x     \r\n     WHERE x.[Id] = @id) WHERE [Id] = @id";
            int result = DbConnection.Execute(sql, new { id = id, logoContent = logoContent, logoContentType = logoContentType });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }
    }
}
