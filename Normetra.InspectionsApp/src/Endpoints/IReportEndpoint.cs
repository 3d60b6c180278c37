/*
 * Uploads a report package; the answer says whether these credentials may store it.
 */
namespace Normetra.InspectionsApp.Endpoints
{
    using System.Threading.Tasks;
    using Data;

    public interface IReportEndpoint
    {
        Task<EndpointResponse<WithPermission<ReportSignature>>> Upload(Credentials credentials, ReportPackage reportPackage);
    }
}
