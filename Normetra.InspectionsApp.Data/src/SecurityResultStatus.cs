/*
 * The outcome of a permission check: allowed, denied or account disabled.
 */
namespace Normetra.InspectionsApp.Data
{
    public enum SecurityResultStatus
    {
        Allowed,
        Denied,
        AccountDisabled
    }
}
