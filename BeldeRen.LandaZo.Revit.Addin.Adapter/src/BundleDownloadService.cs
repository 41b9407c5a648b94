using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Fetches a selection's bundle from the Bundles API: its download address, the zip, its check
    /// and its extraction.
    /// </summary>
    public class BundleDownloadService : IBundleDownloadService
    {
        private readonly IApiClient _apiClient;

        public BundleDownloadService() : this(new ApiClient())
        {
        }

        public BundleDownloadService(IApiClient apiClient)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        public Task<BundleResponse> GetBundleDownloadUrlAsync(ComboSelection selection, CancellationToken ct = default) =>
            _apiClient.GetAsync<BundleResponse>($"Bundles/{BundleHelper.BuildBundleKey(selection)}", null, ct);

        public Task<bool> DownloadBundleAsync(string presignedUrl, string targetPath, CancellationToken ct = default) =>
            _apiClient.DownloadFileAsync(presignedUrl, targetPath, ct);

        public Task<bool> ExtractBundleAsync(string zipPath, string extractPath, CancellationToken ct = default) =>
            ZipArchiveSafeExtractor.ExtractAsync(zipPath, extractPath, ct);

        /// <summary>
        /// The file's SHA-256 as hex must equal the expected one, case aside.
        /// </summary>
        public Task<bool> ValidateBundleAsync(string zipPath, string expectedSha256, CancellationToken ct = default) =>
            Task.Run(() =>
            {
                using (var sha = SHA256.Create())
                using (var stream = File.OpenRead(zipPath))
                {
                    var actual = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
                    return string.Equals(actual, expectedSha256?.Trim(), StringComparison.OrdinalIgnoreCase);
                }
            }, ct);
    }
}
