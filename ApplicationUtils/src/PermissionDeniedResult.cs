/*
 * Adds no members; callers recognise a denied permission by this type.
 */
namespace ApplicationUtils
{
    public class PermissionDeniedResult : ActionResult
    {

    }
}
