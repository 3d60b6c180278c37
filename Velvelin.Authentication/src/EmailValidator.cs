/*
 * Treats an email as valid exactly when System.Net.Mail.MailAddress parses it without throwing.
 */
namespace Velvelin.Authentication
{
	public class EmailValidator : IEmailValidator
	{
		public bool IsValidEmail(string email)
		{
			try 
			{
				new System.Net.Mail.MailAddress(email);
				return true;
			}
			catch 
			{
				return false;
			}
		}
	}
}
