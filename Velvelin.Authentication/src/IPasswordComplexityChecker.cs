/*
 * Contract for judging a password's strength, given strings it must not contain.
 */
using System.Collections.Generic;

namespace Velvelin.Authentication
{
    public interface IPasswordComplexityChecker
    {
        ApplicationUtils.ActionResult IsComplexEnough(IEnumerable<string> exclusions, string password);
    }
}
