/*
 * Gives the form its customer list, taken from the API or the disk cache.
 */
namespace Normetra.InspectionsApp.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Normetra.InspectionsApp.Data;

    public interface ICustomerService
    {
        Task<IList<Customer>> GetCustomers();
    }
}
