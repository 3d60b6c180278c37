/*
 * Asks the API when its customer list last changed and for the list itself, so a caller can skip a
 * download when nothing has changed.
 */
namespace Normetra.InspectionsApp.Endpoints
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Data;

    public interface ICustomerEndpoint
    {
        Task<EndpointResponse<DateTime>> GetLastUpdated(Credentials credentials);

        Task<EndpointResponse<List<Customer>>> GetCustomers(Credentials credentials);
    }
}
