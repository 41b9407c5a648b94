/*
 * Declares the bundle steps for a ComboSelection: ask the API for a download URL, download the
 * archive to a target path, check it against an expected SHA-256 value, and extract it to a
 * folder. The three file operations report success as a bool.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface IBundleDownloadService
    {
        Task<BundleResponse> GetBundleDownloadUrlAsync(
            ComboSelection selection,
            CancellationToken ct = default);

        Task<bool> DownloadBundleAsync(
            string presignedUrl,
            string targetPath,
            CancellationToken ct = default);

        Task<bool> ExtractBundleAsync(
            string zipPath,
            string extractPath,
            CancellationToken ct = default);

        Task<bool> ValidateBundleAsync(
            string zipPath,
            string expectedSha256,
            CancellationToken ct = default);
    }
}
