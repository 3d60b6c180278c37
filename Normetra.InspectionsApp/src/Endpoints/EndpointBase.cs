namespace Normetra.InspectionsApp.Endpoints
{
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using Normetra.InspectionsApp.Helpers;
    using Normetra.InspectionsApp.Properties;
    using RestSharp;

    public abstract class EndpointBase
    {
        /// <summary>
        /// The address in the given URL is replaced by the ApiBaseUrl setting, which defaults to
        /// that same address. The credentials go with the request as HTTP basic authentication.
        /// </summary>
        protected IRestRequest CreateRequest(string url, Method method, Credentials credentials)
        {
            var request = new RestRequest(new Uri(new Uri(Settings.Default.ApiBaseUrl), new Uri(url).PathAndQuery), method);
            var userNameAndPassword = Encoding.UTF8.GetBytes($"{credentials.UserName}:{credentials.Password}");
            request.AddHeader("Authorization", "Basic " + Convert.ToBase64String(userNameAndPassword));
            return request;
        }

        /// <summary>
        /// The answer of a successful request is read with the app's JSON settings.
        /// </summary>
        protected async Task<IRestResponse<T>> ExecuteAsync<T>(IRestRequest request)
        {
            var response = (RestResponse)await new RestClient().ExecuteAsync(request);
            var typedResponse = (RestResponse<T>)response;
            if (response.IsSuccessful)
                typedResponse.Data = JsonSettings.Deserialize<T>(response.Content);
            return typedResponse;
        }
    }
}
