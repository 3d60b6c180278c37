/*
 * Sends the user's credentials to the account validation address with a GET request. The typed
 * reply comes back wrapped in an endpoint response, so callers get a sign-in result instead of the
 * raw transport reply.
 */
namespace Normetra.InspectionsApp.Endpoints
{
    using Velvelin.Authentication.Results;
    using Method = RestSharp.Method;
    using System.Threading.Tasks;

    public class AccountEndpoint : EndpointBase, IAccountEndpoint
    {
        public async Task<EndpointResponse<SignInResult>> SignIn(Credentials credentials)
        {
            var request  = CreateRequest("https://api.test-server.example/api/account/ValidateUser/", Method.GET, credentials);
            var response = await ExecuteAsync<SignInResult>(request);

            return new EndpointResponse<SignInResult>(response);
        }
    }

    /// <summary>
    /// Holds the user name and password given to the request builder; neither value is checked for
    /// null or empty.
    /// </summary>
    public class Credentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        public Credentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }
    }
}
