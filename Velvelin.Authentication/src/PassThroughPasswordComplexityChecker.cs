/*
 * A complexity check that ignores both exclusions and password and reports success every time.
 */
using ApplicationUtils;
using System.Collections.Generic;

namespace Velvelin.Authentication
{
	public class PassThroughPasswordComplexityChecker : IPasswordComplexityChecker
	{
		public ActionResult IsComplexEnough(IEnumerable<string> exclusions, string password)
		{
			return ActionResult.Success();
		}
	}
}
