/*
 * Writes each piece of app state as JSON through JsonSettings to its own file: the current user,
 * the known credentials, the customer list, the field history and the in-progress inspection, plus
 * one file per report package named by its id. Read and Write are the only ways to disk, so every
 * file has the same JSON form. A missing file gives the caller null or an empty default. Report
 * packages sit in two folders, and a package's status decides which folder holds its file.
 */
namespace Normetra.InspectionsApp.Services
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Normetra.InspectionsApp.Data;
    using Normetra.InspectionsApp.Helpers;

    public class CacheService : ICacheService
    {
        private const string InspectionFileName = "Inspection.json";
        private readonly CacheConfig _cacheConfig;

        public CacheService(CacheConfig cacheConfig)
        {
            _cacheConfig = cacheConfig;
        }

        public CredentialsAndIdentity GetCurrentCredentials() => Read<CredentialsAndIdentity>(_cacheConfig.CurrentCredentialsCacheFileName);

        public void StoreCurrentCredentials(CredentialsAndIdentity credentials)
        {
            if (credentials == null)
                Delete(_cacheConfig.CurrentCredentialsCacheFileName);
            else
                Write(_cacheConfig.CurrentCredentialsCacheFileName, credentials);
        }

        /// <summary>
        /// With no file yet, an empty list comes back, so a caller can add to it without checking
        /// for null.
        /// </summary>
        public IList<CredentialsAndIdentity> GetKnownCredentials() => Read<List<CredentialsAndIdentity>>(_cacheConfig.CredentialsCacheFileName) ?? new List<CredentialsAndIdentity>();

        public void StoreKnownCredentials(IList<CredentialsAndIdentity> credentials) => Write(_cacheConfig.CredentialsCacheFileName, credentials);

        public CustomerList GetCustomers() => Read<CustomerList>(_cacheConfig.CustomerCacheFileName) ?? new CustomerList();

        public void StoreCustomers(CustomerList customers) => Write(_cacheConfig.CustomerCacheFileName, customers);

        public Inspection GetCachedInspection() => Read<Inspection>(InspectionFile);

        public bool HasCachedInspection() => File.Exists(InspectionFile);

        public void StoreCachedInspection(Inspection inspection) => Write(InspectionFile, inspection);

        public void ClearCachedInspection() => Delete(InspectionFile);

        public IList<ReportPackage> GetReportPackages()
        {
            // Reads every .json file in the pending-upload folder and the finished folder,
            // skipping a folder not created yet, and sorts the packages from both folders
            // together, newest Timestamp first.
            return new[] { _cacheConfig.InspectionPendingUploadCachePath, _cacheConfig.InspectionCachePath }
                .Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*.json"))
                .Select(Read<ReportPackage>)
                .OrderByDescending(p => p.Timestamp)
                .ToList();
        }

        public void StoreReportPackage(ReportPackage reportPackage)
        {
            var fileName = reportPackage.Id + ".json";
            var pending = reportPackage.Status == ReportStatus.PendingUpload;
            // Writes to the folder that matches the status before deleting the copy in the other
            // folder, so a copy of the package is on disk at every step; the file name is the id,
            // so storing again overwrites it.
            Write(Path.Combine(pending ? _cacheConfig.InspectionPendingUploadCachePath : _cacheConfig.InspectionCachePath, fileName), reportPackage);
            Delete(Path.Combine(pending ? _cacheConfig.InspectionCachePath : _cacheConfig.InspectionPendingUploadCachePath, fileName));
        }

        public Dictionary<HistoryField, List<string>> GetHistory() => Read<Dictionary<HistoryField, List<string>>>(_cacheConfig.HistoryCacheFileName) ?? new Dictionary<HistoryField, List<string>>();

        public void StoreHistory(Dictionary<HistoryField, List<string>> history) => Write(_cacheConfig.HistoryCacheFileName, history);

        /// <summary>
        /// The in-progress inspection has a fixed file name, so the cache holds at most one, and
        /// each store overwrites it.
        /// </summary>
        private string InspectionFile => Path.Combine(_cacheConfig.InspectionInProgressCachePath, InspectionFileName);

        /// <summary>
        /// A file that is not there reads as null.
        /// </summary>
        private static T Read<T>(string fileName)
        {
            return File.Exists(fileName) ? JsonSettings.Deserialize<T>(File.ReadAllText(fileName)) : default(T);
        }

        private static void Delete(string fileName)
        {
            // A file that is not there is left alone, so sign-out and the folder move can call
            // this either way.
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        private static void Write(string fileName, object value)
        {
            // Creates the folder first, since the package folders and the in-progress folder may
            // not exist yet; a folder that already exists is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, JsonSettings.Serialize(value));
        }
    }
}
