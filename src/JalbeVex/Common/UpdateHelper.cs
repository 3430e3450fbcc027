using System;
using System.Reflection;
using AppSupport;
using HostSupport;
using Newtonsoft.Json.Linq;

namespace JalbeVex.Common
{
    /// <summary>
    /// Asks the update address of the settings for the newest version of the product.
    /// </summary>
    public sealed class UpdateHelper
    {
        /// <summary>
        /// The product's own section of the settings and of the registry.
        /// </summary>
        public static string RegSection { get; set; }

        /// <summary>
        /// The product's key, as the update service knows it.
        /// </summary>
        public static string ProductKey;

        private readonly string updateAddress;
        private readonly string query;

        /// <summary>
        /// An empty address means the one in the settings; query is added to the request.
        /// </summary>
        public UpdateHelper(string updateAddress, string query)
        {
            this.updateAddress = updateAddress;
            this.query = query;
        }

        /// <summary>
        /// Earlier versions were known under this key; the update service still answers to it.
        /// </summary>
        public static void AddOldKey(string key)
        {
            ProductKey = key;
        }

        /// <summary>
        /// Asks for the newest version. Null when there is no address or the lookup fails.
        /// The answer is JSON: {"version": "1.2.3", "url": "...", "notes": "..."}.
        /// </summary>
        public ProductInfo GetNewestVersion(string productKey, string excelVersion, bool excelIs32bit, string edition, string licenseEmail)
        {
            string address = string.IsNullOrEmpty(updateAddress) ? ServiceRegistry.GetDataAccess().UpdateAddress : updateAddress;
            if (string.IsNullOrEmpty(address))
                return null;
            try
            {
                string url = string.Format("{0}{1}product={2}&excel={3}&bits={4}&edition={5}&email={6}{7}", address, address.Contains("?") ? "&" : "?",
                    Uri.EscapeDataString(productKey ?? ""), Uri.EscapeDataString(excelVersion), excelIs32bit ? 32 : 64, Uri.EscapeDataString(edition), Uri.EscapeDataString(licenseEmail ?? ""), query);
                JObject answer = JObject.Parse(new WebDownloader().FetchText(url));
                return new ProductInfo(new Version((string)answer["version"]), (string)answer["url"], (string)answer["notes"]);
            }
            catch (Exception ex)
            {
                ServiceRegistry.GetLogger()?.LogErrorSilent(ex);
                return null;
            }
        }

        public sealed class ProductInfo
        {
            public ProductInfo(Version version, string downloadUrl, string notes)
            {
                Version = version;
                DownloadUrl = downloadUrl;
                Notes = notes;
            }

            public Version Version { get; }

            public string DownloadUrl { get; }

            public string Notes { get; }

            /// <summary>
            /// True when the newest version is newer than the one running.
            /// </summary>
            public bool IsNewer()
            {
                return Version > Assembly.GetExecutingAssembly().GetName().Version;
            }
        }
    }
}
