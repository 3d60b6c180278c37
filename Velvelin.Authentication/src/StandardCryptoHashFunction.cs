/*
 * Hashes a password by taking the SHA-256 digest of its UTF-8 bytes, Base64-encoding it and
 * hashing that with BCrypt under a fresh salt. Validation recomputes the digest and accepts a
 * stored hash that matches either the Base64 form or the digest's UTF-8 string decoding.
 */
using BCrypt.Net;
using System;
using System.Text;

namespace Velvelin.Authentication
{
    public class StandardCryptoHashFunction : ICryptoHashFunction
    {
        public string HashPassword(string password)
        {
            // Cost 12 means 2^12 rounds; 'b' gives the $2b$ prefix. The 32-byte digest encodes to
            // 44 characters, within BCrypt's 72-byte input limit.
            var salt = BCrypt.Net.BCrypt.GenerateSalt(12, 'b');
            using System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create();

            return BCrypt.Net.BCrypt.HashPassword(Convert.ToBase64String(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password))), salt);
        }
        public bool ValidatePasswordHash(string password, string passwordHash)
        {
            using System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create();
            var digest = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password));

            // Hashes stored before the digest was Base64-encoded were made from its UTF-8 decoding.
            return BCrypt.Net.BCrypt.Verify(Convert.ToBase64String(digest), passwordHash) || BCrypt.Net.BCrypt.Verify(Encoding.UTF8.GetString(digest), passwordHash);
        }
    }
}
