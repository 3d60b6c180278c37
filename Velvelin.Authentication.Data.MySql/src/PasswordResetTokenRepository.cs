/*
 * Issues, reads, checks and removes password reset tokens, keyed by identity id, in the MySQL
 * PasswordResetToken table through Dapper, using a connection the constructor opens if it is
 * closed. Create makes a random GUID token and returns it, Get and TokenExists look tokens up by
 * identity, and Remove deletes them.
 */
using System;
using System.Data;
using System.Linq;
using Velvelin.Authentication.Data;
using Dapper;

namespace Velvelin.Authentication.Data.MySql
{
    public class PasswordResetTokenRepository : IPasswordResetTokenRepository, IDisposable
    {
        public IDbConnection DbConnection { get; private set; }

        public PasswordResetTokenRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            if (dbConnection.State == ConnectionState.Closed) dbConnection.Open();
        }

        public IPasswordResetToken Create(Guid identityId)
        {
            var token = Guid.NewGuid();
            // Earlier tokens for the identity are not removed here before the new one is inserted.
            var result = DbConnection.Execute("INSERT `PasswordResetToken` (IdentityId, Token) VALUES (@identityId, @token)", new { identityId, token });

            // A null result, not an exception, signals that no row was inserted.
            if (result == 0) return null;

            return new PasswordResetToken
            {
                IdentityId = identityId,
                Token = token
            };
        }

        public IPasswordResetToken Get(Guid identityId)
        {
            // The query has no ORDER BY, so with several rows for one identity, which row
            // FirstOrDefault takes is not fixed. The result is null when there are none.
            return DbConnection.Query<PasswordResetToken>("SELECT * FROM `PasswordResetToken` WHERE `IdentityId` = @identityId", new { identityId }).FirstOrDefault();
        }

        public bool TokenExists(Guid identityId)
        {
            var result = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM `PasswordResetToken` WHERE `IdentityId` = @identityId", new { identityId });
            return result != 0;
        }

        public bool Remove(Guid identityId)
        {
            // Deletes every token of the identity and returns true if at least one row was
            // removed.
            var result = DbConnection.Execute("DELETE FROM `PasswordResetToken` WHERE `IdentityId`=@identityId", new { identityId });
            return result != 0;
        }

        public void Dispose()
        {
            // Drops the reference without closing the connection.
            DbConnection = null;
        }
    }
}
