using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Versions of the bundles on disk (JSON in the application-data BeldeRen folder) against the
    /// versions the Bundles API offers.
    /// </summary>
    public class BundleVersionService : IBundleVersionService
    {
        private readonly IApiClient _apiClient;
        private Dictionary<string, int> _availableBundles = new Dictionary<string, int>();

        public BundleVersionService() : this(new ApiClient())
        {
        }

        public BundleVersionService(IApiClient apiClient)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeldeRen", "BundleVersions.json");

        private static List<BundleInfo> LoadLocalVersions() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<BundleInfo>>(File.ReadAllText(FilePath)) ?? new List<BundleInfo>() : new List<BundleInfo>();

        public Task<BundleInfo> GetLocalVersionAsync(string bundleKey, CancellationToken ct = default) =>
            Task.FromResult(LoadLocalVersions().FirstOrDefault(b => b.Key == bundleKey));

        public Task SaveLocalVersionAsync(BundleInfo bundleInfo, CancellationToken ct = default)
        {
            var versions = LoadLocalVersions();
            versions.RemoveAll(b => b.Key == bundleInfo.Key);
            versions.Add(bundleInfo);
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(versions, Formatting.Indented));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unknown when the API version is not a number; an update when nothing or an older version is on disk.
        /// </summary>
        public async Task<VersionCheckResult> CheckVersionAvailabilityAsync(string bundleKey, string apiVersion, CancellationToken ct = default)
        {
            if (!int.TryParse(apiVersion, out var available))
                return VersionCheckResult.Unknown;

            var local = await GetLocalVersionAsync(bundleKey, ct).ConfigureAwait(false);
            return local == null || local.Version < available ? VersionCheckResult.UpdateAvailable : VersionCheckResult.NoUpdateAvailable;
        }

        public async Task<Dictionary<string, int>> GetAvailableBundlesCachedAsync(CancellationToken ct = default)
        {
            if (_availableBundles.Count == 0)
                await RefreshAvailableBundlesAsync(ct).ConfigureAwait(false);
            return _availableBundles;
        }

        public async Task RefreshAvailableBundlesAsync(CancellationToken ct = default)
        {
            var response = await _apiClient.GetAsync<BundlesListResponse>("Bundles", null, ct).ConfigureAwait(false);
            _availableBundles = response?.Bundles?.ToDictionary(b => b.Key, b => b.Version) ?? new Dictionary<string, int>();
        }
    }
}
