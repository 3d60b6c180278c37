namespace Velvelin.Authentication
{
    /// <summary>
    /// Implementations choose the algorithm, so stored hash strings should be kept as they are and
    /// passed back to ValidatePasswordHash.
    /// </summary>
    public interface ICryptoHashFunction
    {
        /// <summary>
        /// Hashes the given password using the most secure algorithm available.
        /// </summary>
        string HashPassword(string password);

        /// <summary>
        /// Validates a given password against a password hash.
        /// This is not just a comparison of strings as the hash algorithm can (and must) use salts.
        /// Subsequently, multiple hashes of the same string may be valid; so we need a method to check if a password is valid, rather than comparing strings.
        /// </summary>
        bool ValidatePasswordHash(string password, string passwordHash);
    }
}
