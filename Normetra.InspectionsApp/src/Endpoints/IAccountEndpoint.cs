/*
 * Sends a user's credentials to the API and returns its sign-in result.
 */
namespace Normetra.InspectionsApp.Endpoints
{
    using System.Threading.Tasks;
    using Velvelin.Authentication.Results;

    public interface IAccountEndpoint
    {
        Task<EndpointResponse<SignInResult>> SignIn(Credentials credentials);
    }
}
