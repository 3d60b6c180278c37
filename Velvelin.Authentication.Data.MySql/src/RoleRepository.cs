/*
 * Creates, reads, lists and removes roles in the MySQL Role table through Dapper, using a
 * connection the constructor opens if it is closed. RoleExists checks by name, and RoleUseCount
 * counts the IdentityRole rows that link identities to a role.
 */
using System;
using System.Data;
using Dapper;
using Velvelin.Authentication.Data;
using System.Linq;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data.MySql
{
    public class RoleRepository : IRoleRepository, IDisposable
    {
        public IDbConnection DbConnection { get; private set; }

        public RoleRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
        }

        public bool Create(string name)
        {
            // The generated id is not returned; callers learn only whether a row was inserted and
            // would need Get or GetAll to find the id.
            var id = Guid.NewGuid();
            var result = DbConnection.Execute("INSERT `Role` (Id, Name) VALUES (@id, @name)", new { id, name });
            return result != 0;
        }

        public IRole Get(Guid id)
        {
            // Null when no role has this id.
            return DbConnection.Query<Role>("SELECT * FROM `Role` WHERE `Id` = @id", new { id }).FirstOrDefault();
        }

        public IList<IRole> GetAll()
        {
            return DbConnection.Query<Role>("SELECT * FROM `Role`").Cast<IRole>().ToList();
        }

        public RepositoryResult Remove(Guid id)
        {
            // Only the Role row is deleted; IdentityRole links to it are left as they are, and
            // RoleUseCount shows how many exist.
            var result = DbConnection.Execute("DELETE FROM `Role` WHERE `Id`=@id", new { id });

            if (result == 0)
            {
                return new RepositoryResult
                {
                    Status = RepositoryResultStatus.FailNotFound
				};
            }

            return new RepositoryResult
            {
                Status = RepositoryResultStatus.Ok
			};
        }

        public bool RoleExists(string name)
        {
            // Matches on name, so true means a role of that name exists whatever its id.
            var result = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM `Role` WHERE `name`=@name", new { name });
            return result != 0;
        }

        public int RoleUseCount(Guid id)
        {
            // Zero means no identity holds the role.
            return DbConnection.ExecuteScalar<int>("SELECT COUNT(RoleId) AS ExistingCount FROM `IdentityRole` WHERE `RoleId`=@roleId", new { roleId = id });
        }

        public void Dispose()
        {
            // Drops the reference only; the connection is not closed here.
            DbConnection = null;
        }
    }
}
