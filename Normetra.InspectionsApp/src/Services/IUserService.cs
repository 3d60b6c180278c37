namespace Normetra.InspectionsApp.Services
{
    using System.Threading.Tasks;
    using Velvelin.Authentication.Results;

    public interface IUserService
    {
        /// <summary>
        /// Who is signed in, kept across restarts; null when nobody is.
        /// </summary>
        CredentialsAndIdentity CurrentUser { get; }

        Task<SignInResult> SignIn(string userName, string password);

        void SignOut();
    }
}
