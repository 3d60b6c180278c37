/*
 * Checks a password against length bounds, a rule requiring an ASCII lower-case letter, upper-case
 * letter and digit, and a list of excluded substrings, collecting one clause per broken rule. If
 * any clause was collected, they are joined into one "Must ..." sentence returned as a failure;
 * otherwise success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationUtils;

namespace Velvelin.Authentication
{
    public class StandardPasswordComplexityChecker : IPasswordComplexityChecker
    {
        public int MinLength { get; set; } = 8;
        public int MaxLength { get; set; } = 200;

        /// <summary>
        /// The password must be non-null, since its Length is read first.
        /// </summary>
        public ActionResult IsComplexEnough(IEnumerable<string> exclusions, string password)
        {
            List<string> clauses = new List<string>();

            if (password.Length < MinLength)
            {
                clauses.Add($"be at least {MinLength} letters long");
            }

            if (password.Length > MaxLength)
            {
                clauses.Add($"be less than {MaxLength} letters long");
            }

            if (!ContainsMixedCasesAndNumber(password))
            {
                clauses.Add("contain at least one upper case letter, one lower case letter, and a number");
            }

            if (exclusions != null)
            {
                foreach (var exclusion in exclusions)
                {
                    // Case-insensitive substring match; null or empty exclusions are skipped
                    // because an empty string would match every password.
                    if(!string.IsNullOrEmpty(exclusion) && password.ToLowerInvariant().Contains(exclusion.ToLowerInvariant()))
                    {
                        clauses.Add($"not contain '{exclusion}'");
                    }
                }
            }

            if (clauses.Any())
            {
                return ActionResult.Failure($"Must {JoinSentenceClauses(clauses, ", ", "and ")}");
            }

            return ActionResult.Success();
        }

        /// <summary>
        /// Puts midJoin after every clause but the last and finalJoin before the last; clauses A,
        /// B, C give "A, B, and C", and a single clause A gives just "A". The list must be
        /// non-empty, as Last throws on an empty list.
        /// </summary>
        private string JoinSentenceClauses(List<string> clauses, string midJoin, string finalJoin)
        {
            string built = "";
            for(int i = 0; i < clauses.Count - 1; i++)
            {
                built += $"{clauses[i]}{midJoin}";
            }

            built += $"{(clauses.Count == 1 ? "" : finalJoin)}{clauses.Last()}";

            return built;
        }

        /// <summary>
        /// Only ASCII letters and digits count, so a password whose only lower-case letter is 'é'
        /// fails the lower-case test.
        /// </summary>
        private bool ContainsMixedCasesAndNumber(string password)
        {
            string lowers = "abcdefghijklmnopqrstuvwxyz";
            string uppers = lowers.ToUpperInvariant();
            string numbers = "0123456789";

            return lowers.Intersect(password).Any()
                && uppers.Intersect(password).Any()
                && numbers.Intersect(password).Any();
        }
    }
}
