/*
 * Reads customer data with two GET calls that take the same credentials. One asks when the
 * customer data last changed, and the other downloads the full customer list. Each call builds a
 * request, awaits the typed reply and wraps it in an endpoint response.
 */
namespace Normetra.InspectionsApp.Endpoints
{
    using Data;
    using Method = RestSharp.Method;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public class CustomerEndpoint : EndpointBase, ICustomerEndpoint
    {
        public async Task<EndpointResponse<DateTime>> GetLastUpdated(Credentials credentials)
        {
            var request  = CreateRequest("https://api.test-server.example/api/customer/LastUpdated/", Method.GET, credentials);
            var response = await ExecuteAsync<DateTime>(request);

            return new EndpointResponse<DateTime>(response);
        }

        public async Task<EndpointResponse<List<Customer>>> GetCustomers(Credentials credentials)
        {
            var request  = CreateRequest("https://api.test-server.example/api/customer/Get/", Method.GET, credentials);
            var response = await ExecuteAsync<List<Customer>>(request);

            return new EndpointResponse<List<Customer>>(response);
        }
    }
}
