namespace Normetra.InspectionsApp.Endpoints
{
    using RestSharp;

    public class EndpointResponse<T>
    {
        /// <summary>
        /// True when the API answered with a success status.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// False when the API could not be reached at all, as when working offline.
        /// </summary>
        public bool Reached { get; }

        public T Data { get; }

        public string Error { get; }

        public EndpointResponse(IRestResponse<T> response)
        {
            Success = response.IsSuccessful;
            Reached = response.ResponseStatus == ResponseStatus.Completed;
            Data = response.Data;
            Error = response.ErrorMessage ?? (Success ? null : $"{(int)response.StatusCode} {response.StatusDescription}");
        }
    }
}
