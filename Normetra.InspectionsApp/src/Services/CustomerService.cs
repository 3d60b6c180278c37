/*
 * Reads the cached list, asks the API for its last-updated time and downloads the list only when
 * that time is later, storing list and time together. Every failure leaves the cached list as the
 * answer.
 */
namespace Normetra.InspectionsApp.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Normetra.InspectionsApp.Data;
    using Normetra.InspectionsApp.Endpoints;

    /// <summary>
    /// Fetches the customer list only when the API's copy is newer than the cached one, and falls
    /// back on the cache when the API can't be reached.
    /// </summary>
    public class CustomerService : ICustomerService
    {
        private readonly ICustomerEndpoint _customerEndpoint;
        private readonly ICacheService _cacheService;
        private readonly IUserService _userService;

        public CustomerService(ICustomerEndpoint customerEndpoint, ICacheService cacheService, IUserService userService)
        {
            _customerEndpoint = customerEndpoint;
            _cacheService = cacheService;
            _userService = userService;
        }

        public async Task<IList<Customer>> GetCustomers()
        {
            var cached = _cacheService.GetCustomers();
            var credentials = _userService.CurrentUser.Credentials;

            var lastUpdated = await _customerEndpoint.GetLastUpdated(credentials);
            // For example, if the cache is from 10:00 and the API reports 11:00, the list is
            // fetched; if the API reports 10:00 or the call fails, there is no download.
            if (lastUpdated.Success && lastUpdated.Data > cached.LastUpdatedUtc)
            {
                var customers = await _customerEndpoint.GetCustomers(credentials);
                if (customers.Success)
                {
                    // The stored time is the one from the first call. A failed download stores
                    // nothing, so the next call tries again.
                    cached = new CustomerList { LastUpdatedUtc = lastUpdated.Data, Customers = customers.Data };
                    _cacheService.StoreCustomers(cached);
                }
            }

            return cached.Customers;
        }
    }
}
