/*
 * Manages roles in the Role table and counts their uses in IdentityRole, using Dapper on a
 * connection the constructor opens if it is closed. Each method is one statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication.Data.SqlServer
{
    public class RoleRepository : IRoleRepository, IDisposable
    {
        public IDbConnection DbConnection { get; private set; }

        public RoleRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            if (dbConnection.State == ConnectionState.Closed)
                dbConnection.Open();
        }

        /// <summary>
        /// The new role's id is created here and not returned; the result says only whether a row
        /// was inserted.
        /// </summary>
        public bool Create(string name)
        {
            return DbConnection.Execute("INSERT [Role] (Id, Name) VALUES (@id, @Name)", new { id = Guid.NewGuid(), name = name }) != 0;
        }

        public IRole Get(Guid id)
        {
            return DbConnection.Query<Role>("SELECT * FROM [Role] WHERE [Id] = @id", new { id = id }).FirstOrDefault();
        }

        public IList<IRole> GetAll()
        {
            return DbConnection.Query<Role>("SELECT * FROM [Role]").Cast<IRole>().ToList();
        }

        /// <summary>
        /// Deletes only the Role row; IdentityRole rows naming the role are not touched here.
        /// RoleUseCount gives the number of those rows.
        /// </summary>
        public RepositoryResult Remove(Guid id)
        {
            int result = DbConnection.Execute("DELETE FROM [Role] WHERE [Id]=@id", new { id = id });
            if (result == 0)
                return new RepositoryResult { Status = RepositoryResultStatus.RecordNotFound };
            return new RepositoryResult { Status = RepositoryResultStatus.Ok };
        }

        /// <summary>
        /// Matches by name, whereas Get matches by id.
        /// </summary>
        public bool RoleExists(string name)
        {
            int existing = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM [Role] WHERE [name]=@name", new { name = name });
            return existing != 0;
        }

        /// <summary>
        /// Counts IdentityRole links, so a role held by three identities gives 3, and an unused or
        /// unknown id gives 0.
        /// </summary>
        public int RoleUseCount(Guid id)
        {
            return DbConnection.ExecuteScalar<int>("SELECT COUNT(RoleId) AS ExistingCount FROM [IdentityRole] WHERE [RoleId]=@roleId", new { roleId = id });
        }

        /// <summary>
        /// Clears only the reference; the connection is left open for its owner.
        /// </summary>
        public void Dispose()
        {
            DbConnection = null;
        }
    }
}
