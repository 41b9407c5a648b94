/*
 * Family catalogue operations for a ComboSelection: scan for available families, read them back
 * from a cache, locate and validate the selection's family folder, download and extract its
 * bundle, check for a newer version, and clear a corrupted cache.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface IFamilyDownloadService
    {
        /// <summary>
        /// forceUpdate and silent both default to false, so a plain call passes neither flag.
        /// </summary>
        Task<ReadOnlyCollection<DisplayableFamilyItem>> ScanAvailableFamilies(
            ComboSelection selection,
            bool forceUpdate = false,
            bool silent = false,
            CancellationToken ct = default);

        bool AreFamiliesLoaded(ComboSelection selection);

        void ClearCorruptedCache(ComboSelection selection);

        ReadOnlyCollection<DisplayableFamilyItem> GetCachedFamilies(ComboSelection selection);

        string GetFamilyFolderPath(ComboSelection selection);

        Task<bool> DownloadAndExtractBundleAsync(
            ComboSelection selection,
            CancellationToken ct = default);

        bool ValidateFamilyFolder(ComboSelection selection);

        Task<bool> IsNewVersionAvailableAsync(
            ComboSelection selection,
            CancellationToken ct = default);

        /// <summary>
        /// Unlike the other members, this one also takes a source path and returns a plain
        /// IEnumerable rather than a ReadOnlyCollection.
        /// </summary>
        System.Collections.Generic.IEnumerable<DisplayableFamilyItem> GetDisplayableFromDocument(string sourceUserVisiblePath, ComboSelection selection);
    }
}
