using BCrypt.Net;
using System.Text;

namespace Velvelin.Authentication
{
    public class StandardCryptoHashFunction : ICryptoHashFunction
    {
        public string HashPassword(string password)
        {
            var salt = BCrypt.Net.BCrypt.GenerateSalt(12, 'b');
            System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create();

            return BCrypt.Net.BCrypt.HashPassword(Encoding.UTF8.GetString(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password))), salt);
        }
        public bool ValidatePasswordHash(string password, string passwordHash)
        {
            System.Security.Cryptography.SHA256 sha256Hash = System.Security.Cryptography.SHA256.Create();

            return BCrypt.Net.BCrypt.Verify(Encoding.UTF8.GetString(sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(password))), passwordHash);
        }
    }
}
