namespace Normetra.InspectionsApp.Services
{
    using System.Collections.Generic;
    using Normetra.InspectionsApp.Data;

    /// <summary>
    /// Keeps the app's state on disk, at the CacheConfig paths, so it works offline and survives a
    /// restart.
    /// </summary>
    public interface ICacheService
    {
        CredentialsAndIdentity GetCurrentCredentials();

        /// <summary>
        /// Null signs the current user out.
        /// </summary>
        void StoreCurrentCredentials(CredentialsAndIdentity credentials);

        IList<CredentialsAndIdentity> GetKnownCredentials();

        void StoreKnownCredentials(IList<CredentialsAndIdentity> credentials);

        CustomerList GetCustomers();

        void StoreCustomers(CustomerList customers);

        Inspection GetCachedInspection();

        bool HasCachedInspection();

        void StoreCachedInspection(Inspection inspection);

        void ClearCachedInspection();

        IList<ReportPackage> GetReportPackages();

        /// <summary>
        /// Kept in the pending-upload folder until its status is Uploaded, then in the finished
        /// one.
        /// </summary>
        void StoreReportPackage(ReportPackage reportPackage);

        Dictionary<HistoryField, List<string>> GetHistory();

        void StoreHistory(Dictionary<HistoryField, List<string>> history);
    }
}
