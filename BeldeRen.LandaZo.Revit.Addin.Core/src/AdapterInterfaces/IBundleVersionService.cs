/*
 * Tracks bundle versions by bundle key. It reads and saves the locally recorded BundleInfo and
 * compares a key with an API version to give a VersionCheckResult. It also exposes a cached map of
 * available bundles and a separate refresh call.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface IBundleVersionService
    {
        Task<BundleInfo> GetLocalVersionAsync(string bundleKey, CancellationToken ct = default);

        Task SaveLocalVersionAsync(BundleInfo bundleInfo, CancellationToken ct = default);

        Task<VersionCheckResult> CheckVersionAvailabilityAsync(
            string bundleKey,
            string apiVersion,
            CancellationToken ct = default);

        Task<Dictionary<string, int>> GetAvailableBundlesCachedAsync(CancellationToken ct = default);

        Task RefreshAvailableBundlesAsync(CancellationToken ct = default);
    }
}
