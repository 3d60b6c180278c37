/*
 * Keeps password reset tokens per identity in the PasswordResetToken table through Dapper, on a
 * connection the constructor opens if it is closed. Create issues a new random Guid token, Get and
 * TokenExists look tokens up by identity, and Remove deletes them. Each method is a single
 * statement without a transaction.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using Velvelin.Authentication.Data;

namespace Velvelin.Authentication.Data.SqlServer
{
    public class PasswordResetTokenRepository: IPasswordResetTokenRepository, IDisposable
    {
        public IDbConnection DbConnection { get; private set; }

        public PasswordResetTokenRepository(IDbConnection dbConnection)
        {
            DbConnection = dbConnection;
            if (dbConnection.State == ConnectionState.Closed)
                dbConnection.Open();
        }

        /// <summary>
        /// Returns null when the insert reports no row. Otherwise it returns an object built from
        /// the inputs, not read back from the table.
        /// </summary>
        public IPasswordResetToken Create(Guid identityId)
        {
            Guid token = Guid.NewGuid();
            int result = DbConnection.Execute("INSERT [PasswordResetToken] (identityId, token) VALUES (@identityId, @token)", new { identityId = identityId, token = token });
            if (result == 0)
                return null;
            return new PasswordResetToken() { IdentityId = identityId, Token = token };
        }


        /// <summary>
        /// If an identity has several tokens, the first row returned is given; returns null when it
        /// has none.
        /// </summary>
        public IPasswordResetToken Get(Guid identityId)
        {
            return DbConnection.Query<PasswordResetToken>("SELECT * FROM [PasswordResetToken] WHERE [IdentityId] = @identityId", new { identityId }).FirstOrDefault();
        }

        public bool TokenExists(Guid identityId)
        {
            int result = DbConnection.ExecuteScalar<int>("SELECT COUNT(Id) AS ExistingCount FROM [PasswordResetToken] WHERE [IdentityId] = @identityId", new { identityId = identityId });
            return result != 0;
        }

        /// <summary>
        /// Deletes every token of the identity and returns false when there were none.
        /// </summary>
        public bool Remove(Guid identityId)
        {
            int result = DbConnection.Execute("DELETE FROM [PasswordResetToken] WHERE [IdentityId]=@identityId", new { identityId = identityId });
            return result != 0;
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
