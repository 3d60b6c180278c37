/*
 * Contract for deciding whether an email address string is acceptable.
 */
namespace Velvelin.Authentication
{
    public interface IEmailValidator
    {
        bool IsValidEmail(string email);
    }
}
