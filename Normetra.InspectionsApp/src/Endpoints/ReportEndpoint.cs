namespace Normetra.InspectionsApp.Endpoints
{
    using Data;
    using Helpers;
    using Method = RestSharp.Method;
    using RestSharp;
    using System.Threading.Tasks;

    public class ReportEndpoint : EndpointBase, IReportEndpoint
    {
        /// <summary>
        /// The whole package, report and attachments, goes as one indented JSON body; the API
        /// answers with the signature of what it stored, or refuses the credentials.
        /// </summary>
        public async Task<EndpointResponse<WithPermission<ReportSignature>>> Upload(Credentials credentials, ReportPackage reportPackage)
        {
            var request  = CreateRequest("https://api.test-server.example/api/report/Upload/", Method.POST, credentials);
            request.AddParameter("application/json", JsonSettings.Serialize(reportPackage), ParameterType.RequestBody);
            var response = await ExecuteAsync<WithPermission<ReportSignature>>(request);

            return new EndpointResponse<WithPermission<ReportSignature>>(response);
        }
    }
}
