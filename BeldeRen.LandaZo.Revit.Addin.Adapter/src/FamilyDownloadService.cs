using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Downloads a selection's bundle into the application-data BeldeRen Families folder and lists
    /// its families and duct types; the scan runs on Revit's thread through an external event, so
    /// this service must be built in Revit's API context.
    /// </summary>
    public class FamilyDownloadService : IFamilyDownloadService
    {
        private static readonly ElementId[] DuctTypeCategories =
        {
            new ElementId(BuiltInCategory.OST_DuctCurves),
            new ElementId(BuiltInCategory.OST_FlexDuctCurves)
        };

        private readonly IBundleDownloadService _downloadService;
        private readonly IBundleVersionService _versionService;
        private readonly FamilyScanHandler _scanHandler;
        private readonly ExternalEvent _scanEvent;
        private readonly Dictionary<string, ReadOnlyCollection<DisplayableFamilyItem>> _scannedFamilies = new Dictionary<string, ReadOnlyCollection<DisplayableFamilyItem>>();

        public FamilyDownloadService(IBundleDownloadService downloadService, IBundleVersionService versionService)
        {
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
            _versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
            _scanHandler = new FamilyScanHandler(this);
            _scanEvent = ExternalEvent.Create(_scanHandler);
        }

        public string GetFamilyFolderPath(ComboSelection selection) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeldeRen", "Families", BundleHelper.BuildBundleKey(selection));

        public bool ValidateFamilyFolder(ComboSelection selection)
        {
            var folder = GetFamilyFolderPath(selection);
            return Directory.Exists(folder) && Directory.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories)
                .Any(f => f.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".rvt", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The folder's contents are replaced only by a zip whose SHA-256 matches; the zip is
        /// deleted either way.
        /// </summary>
        public async Task<bool> DownloadAndExtractBundleAsync(ComboSelection selection, CancellationToken ct = default)
        {
            var bundleKey = BundleHelper.BuildBundleKey(selection);
            var bundle = await _downloadService.GetBundleDownloadUrlAsync(selection, ct).ConfigureAwait(false);
            if (bundle == null || string.IsNullOrWhiteSpace(bundle.PresignedUrl))
                return false;

            var zipPath = Path.Combine(Path.GetTempPath(), $"{bundleKey}_{Guid.NewGuid():N}.zip");
            var folder = GetFamilyFolderPath(selection);
            var extractPath = folder + ".extracting";
            try
            {
                if (!await _downloadService.DownloadBundleAsync(bundle.PresignedUrl, zipPath, ct).ConfigureAwait(false)
                    || !await _downloadService.ValidateBundleAsync(zipPath, bundle.Sha256, ct).ConfigureAwait(false))
                    return false;

                if (Directory.Exists(extractPath))
                    Directory.Delete(extractPath, true);
                if (!await _downloadService.ExtractBundleAsync(zipPath, extractPath, ct).ConfigureAwait(false))
                    return false;

                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.Move(extractPath, folder);

                await _versionService.SaveLocalVersionAsync(new BundleInfo { Key = bundleKey, Version = int.TryParse(bundle.Version, out var version) ? version : 0 }, ct).ConfigureAwait(false);
                return true;
            }
            finally
            {
                if (File.Exists(zipPath))
                    File.Delete(zipPath);
                if (Directory.Exists(extractPath))
                    Directory.Delete(extractPath, true);
            }
        }

        /// <summary>
        /// This session's list unless forceUpdate; the bundle is downloaded when forced or when no
        /// valid folder is on disk, then scanned on Revit's thread. The awaits come back to the
        /// caller's thread, which shows the dialog and keeps the list.
        /// </summary>
        public async Task<ReadOnlyCollection<DisplayableFamilyItem>> ScanAvailableFamilies(ComboSelection selection, bool forceUpdate = false, bool silent = false, CancellationToken ct = default)
        {
            var key = selection.GetSelectionKey();
            if (!forceUpdate && _scannedFamilies.TryGetValue(key, out var scanned))
                return scanned;

            if (forceUpdate || !ValidateFamilyFolder(selection))
            {
                bool downloaded;
                try
                {
                    downloaded = await DownloadAndExtractBundleAsync(selection, ct);
                }
                catch (Exception)
                {
                    downloaded = false;
                }

                if (!downloaded && !ValidateFamilyFolder(selection))
                {
                    if (!silent)
                        TaskDialog.Show("BeldeRen", "The families for this selection could not be downloaded.");
                    return new ReadOnlyCollection<DisplayableFamilyItem>(new List<DisplayableFamilyItem>());
                }
            }

            var tcs = new TaskCompletionSource<ReadOnlyCollection<DisplayableFamilyItem>>(TaskCreationOptions.RunContinuationsAsynchronously);
            _scanHandler.Prepare(selection, tcs, silent);
            _scanEvent.Raise();
            var items = await tcs.Task;
            _scannedFamilies[key] = items;
            return items;
        }

        /// <summary>
        /// The bundle is on disk: a valid folder and a saved local version.
        /// </summary>
        public bool AreFamiliesLoaded(ComboSelection selection) =>
            ValidateFamilyFolder(selection) && _versionService.GetLocalVersionAsync(BundleHelper.BuildBundleKey(selection)).GetAwaiter().GetResult() != null;

        public ReadOnlyCollection<DisplayableFamilyItem> GetCachedFamilies(ComboSelection selection) =>
            _scannedFamilies.TryGetValue(selection.GetSelectionKey(), out var items) ? items : null;

        public void ClearCorruptedCache(ComboSelection selection)
        {
            _scannedFamilies.Remove(selection.GetSelectionKey());
            var folder = GetFamilyFolderPath(selection);
            if (Directory.Exists(folder) && !ValidateFamilyFolder(selection))
                Directory.Delete(folder, true);
        }

        public async Task<bool> IsNewVersionAvailableAsync(ComboSelection selection, CancellationToken ct = default)
        {
            var bundleKey = BundleHelper.BuildBundleKey(selection);
            var available = await _versionService.GetAvailableBundlesCachedAsync(ct).ConfigureAwait(false);
            return available.TryGetValue(bundleKey, out var version)
                && await _versionService.CheckVersionAvailabilityAsync(bundleKey, version.ToString(), ct).ConfigureAwait(false) == VersionCheckResult.UpdateAvailable;
        }

        /// <summary>
        /// The duct types of a bundle's project file, read with the application the scan runs in.
        /// </summary>
        public IEnumerable<DisplayableFamilyItem> GetDisplayableFromDocument(string sourceUserVisiblePath, ComboSelection selection)
        {
            var document = RevitDocumentHelper.OpenInBackground(_scanHandler.ActiveApplication.Application, sourceUserVisiblePath, true, DetachFromCentralOption.DetachAndDiscardWorksets);
            try
            {
                return new FilteredElementCollector(document)
                    .WhereElementIsElementType()
                    .OfType<ElementType>()
                    .Where(type => type.Category != null && DuctTypeCategories.Contains(type.Category.Id))
                    .Select(type => (DisplayableFamilyItem)new SystemTypeItem(type.Name, type.UniqueId, selection.EndType, selection.Material, selection.Gauge,
                        type.Category.Name, type.GetPreviewImage(new System.Drawing.Size(96, 96)), sourceUserVisiblePath))
                    .ToList();
            }
            finally
            {
                document.Close(false);
            }
        }

        /// <summary>
        /// The family's category is the name of the folder holding it; its image the same-named .png.
        /// </summary>
        public FamilyItem CreateFamilyItemFromFile(string rfaPath, ComboSelection selection)
        {
            var imagePath = Path.ChangeExtension(rfaPath, ".png");
            return new FamilyItem(Path.GetFileNameWithoutExtension(rfaPath), rfaPath, File.Exists(imagePath) ? imagePath : null,
                selection.EndType, selection.Material, selection.Gauge, Path.GetFileName(Path.GetDirectoryName(rfaPath)));
        }
    }
}
