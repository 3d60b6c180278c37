/*
 * Checks Velvelin's password rules, password hashing and email check directly, with no database or
 * shared state.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using ApplicationUtils;
using Velvelin.Authentication;
using Xunit;

namespace Security.Tests
{
    public class AuthenticationRulesTests
    {
        private readonly StandardPasswordComplexityChecker _checker = new StandardPasswordComplexityChecker();

        /// <summary>
        /// Each failed clause is named, and two are joined with ", and". For example, "abc" fails
        /// both the 8-letter minimum and the character mix.
        /// </summary>
        [Theory]
        [InlineData("Abc1", "Must be at least 8 letters long")]
        [InlineData("abcdefgh1", "Must contain at least one upper case letter, one lower case letter, and a number")]
        [InlineData("ABCDEFGH1", "Must contain at least one upper case letter, one lower case letter, and a number")]
        [InlineData("Abcdefghi", "Must contain at least one upper case letter, one lower case letter, and a number")]
        [InlineData("abc", "Must be at least 8 letters long, and contain at least one upper case letter, one lower case letter, and a number")]
        public void PasswordRulesNameEachFailedClause(string password, string message)
        {
            // Null exclusions are accepted and add no clause.
            var result = _checker.IsComplexEnough(null, password);

            Assert.Equal(ActionStatus.Failure, result.Status);
            Assert.Equal(message, result.Message);
        }

        [Fact]
        public void PasswordRulesJoinThreeClausesAndHonourMaxLengthAndExclusions()
        {
            var checker = new StandardPasswordComplexityChecker { MaxLength = 10 };

            // At 12 letters the password is over the maximum of 10. The empty exclusion is
            // ignored, while JOHN matches the lower-case john regardless of case, so three clauses
            // are joined with commas and a final ", and".
            var result = checker.IsComplexEnough(new[] { "", "JOHN" }, "xxjohnxxxxxx");

            Assert.Equal("Must be less than 10 letters long, contain at least one upper case letter, one lower case letter, and a number, and not contain 'JOHN'", result.Message);
        }

        [Fact]
        public void PasswordRulesAcceptAComplexPassword()
        {
            Assert.Equal(ActionStatus.Success, _checker.IsComplexEnough(new[] { "john@example.com" }, "Secret123").Status);
            Assert.Equal(ActionStatus.Success, new PassThroughPasswordComplexityChecker().IsComplexEnough(new[] { "a" }, "a").Status);
        }

        [Fact]
        public void HashValidatesItsOwnPasswordOnlyAndIsSalted()
        {
            var hashFunction = new StandardCryptoHashFunction();

            var hash = hashFunction.HashPassword("Secret123");

            // The prefix marks bcrypt version 2b at cost 12. Two hashes of one password differ
            // because each gets its own salt.
            Assert.StartsWith("$2b$12$", hash);
            Assert.True(hashFunction.ValidatePasswordHash("Secret123", hash));
            Assert.False(hashFunction.ValidatePasswordHash("Secret124", hash));
            Assert.NotEqual(hash, hashFunction.HashPassword("Secret123"));
            // The hash is bcrypt over the Base64 of the password's SHA-256, so bcrypt's input is
            // 44 characters whatever the password's length.
            Assert.True(BCrypt.Net.BCrypt.Verify(Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("Secret123"))), hash));
        }

        [Theory]
        [InlineData("someone@example.com", true)]
        [InlineData("not an address", false)]
        [InlineData(null, false)]
        public void EmailCheck(string email, bool valid)
        {
            Assert.Equal(valid, new EmailValidator().IsValidEmail(email));
        }
    }
}
