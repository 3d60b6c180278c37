/*
 * Holds the file and folder paths the app uses for its local caches, and builds them all under one
 * data folder.
 */
namespace Normetra.InspectionsApp
{
    using System;
    using System.IO;

    public class CacheConfig
    {
        public string CurrentCredentialsCacheFileName { get; set; }

        public string CredentialsCacheFileName { get; set; }

        public string CustomerCacheFileName { get; set; }

        /// <summary>
        /// Values of earlier submitted inspections, offered as suggestions.
        /// </summary>
        public string HistoryCacheFileName { get; set; }

        /// <summary>
        /// The three inspection entries are folder paths with no extension, unlike the single-file
        /// JSON caches above.
        /// </summary>
        public string InspectionInProgressCachePath { get; set; }

        public string InspectionPendingUploadCachePath { get; set; }

        public string InspectionCachePath { get; set; }
    }

    public static class CacheConfigFactory
    {
        /// <summary>
        /// Builds a fresh instance on every call, computing each path from the same base folder so
        /// all caches move together if that folder changes.
        /// </summary>
        public static CacheConfig Create()
        {
            // Every cache path sits under the roaming application data folder, in Normetra.
            // Nothing here creates the folder.
            var cacheDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Normetra");

            // For example, with a roaming folder of C:\Users\x\AppData\Roaming, history goes to
            // C:\Users\x\AppData\Roaming\Normetra\History.json.
            var cacheConfig = new CacheConfig
            {
                CurrentCredentialsCacheFileName = Path.Combine(cacheDirectory, "CurrentCredentials.json"),
                CredentialsCacheFileName = Path.Combine(cacheDirectory, "Credentials.json"),
                CustomerCacheFileName = Path.Combine(cacheDirectory, "Customers.json"),
                HistoryCacheFileName = Path.Combine(cacheDirectory, "History.json"),
                InspectionInProgressCachePath = Path.Combine(cacheDirectory, "InProgress"),
                InspectionPendingUploadCachePath = Path.Combine(cacheDirectory, "Upload"),
                InspectionCachePath = Path.Combine(cacheDirectory, "Finished")
            };

            return cacheConfig;
        }
    }
}
