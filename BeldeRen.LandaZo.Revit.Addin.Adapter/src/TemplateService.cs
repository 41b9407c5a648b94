/*
 * Lists server templates and turns one of them into a local Revit template file. The listing keeps
 * active templates, sorts them by key and, when both preferences are given, keeps keys containing
 * the language and unit-system tokens. Preparing a template fetches its details for a presigned
 * URL, downloads a zip into a short temp path, extracts it beside the zip, picks one .rte file for
 * the Revit version, and deletes the zip. On success the extracted folder stays, since the
 * returned path points into it; on any failure the zip and folder are removed and the exception is
 * rethrown.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    public class TemplateService : ITemplateService
    {
        /// <summary>
        /// Every request goes through this client; the constructor rejects null, so it is never
        /// null afterwards.
        /// </summary>
        private readonly IApiClient _apiClient;

        public TemplateService(IApiClient apiClient)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        public async Task<IEnumerable<Template>> GetAvailableTemplatesAsync(string language, string unitSystem, CancellationToken ct = default)
        {
            var resp = await _apiClient.GetAsync<TemplateResponse>("Templates/", null, ct);
            // A null response or an empty list yields an empty list, never null.
            if (resp?.Templates == null || !resp.Templates.Any())
            {
                return new List<Template>();
            }

            // This is a deferred LINQ query, so the filter below is chained onto it and nothing
            // runs until the caller enumerates the result.
            IEnumerable<Template> templates = resp.Templates.Where(t => t.Active).OrderBy(t => t.Key);

            // Filter templates by user's language and unit system preferences
            if (!string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(unitSystem))
            {
                // The filter is applied only when both values are non-empty; if either is missing,
                // every active template is returned.
                templates = FilterTemplatesByUserSettings(templates, language, unitSystem);
            }

            return templates;
        }
        public async Task<TemplateDetailResponse> GetTemplateDetailsAsync(string templateKey, CancellationToken ct = default)
        {
            // A blank key is rejected before any request is made.
            if (string.IsNullOrWhiteSpace(templateKey))
            {
                throw new ArgumentException("Template key cannot be null or empty", nameof(templateKey));
            }

            try
            {
                // The key is appended to the route, so key "abc" requests "Templates/abc".
                var response = await _apiClient.GetAsync<TemplateDetailResponse>($"Templates/{templateKey}", null, ct);
                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns false when the download fails; a failure around it, such as a directory that
        /// cannot be created, is thrown on with its cause.
        /// </summary>
        private async Task<bool> DownloadTemplateAsync(string presignedUrl, string targetPath, CancellationToken ct = default)
        {
            // The argument checks sit outside the try, so they surface as ArgumentException
            // instead of being wrapped below.
            if (string.IsNullOrWhiteSpace(presignedUrl))
            {
                throw new ArgumentException("Presigned URL cannot be null or empty", nameof(presignedUrl));
            }

            if (string.IsNullOrWhiteSpace(targetPath))
            {
                throw new ArgumentException("Target path cannot be null or empty", nameof(targetPath));
            }

            try
            {
                // Ensure the target directory exists
                var targetDirectory = Path.GetDirectoryName(targetPath);
                // GetDirectoryName gives null or empty for a root or bare file name, and then no
                // directory is created.
                if (!string.IsNullOrEmpty(targetDirectory) && !Directory.Exists(targetDirectory))
                {
                    Directory.CreateDirectory(targetDirectory);
                }
                return await _apiClient.DownloadFileAsync(presignedUrl, targetPath, ct);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Failed to download template file.", ex);
            }
        }

        private async Task<bool> ExtractTemplateAsync(string zipPath, string extractPath, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(zipPath))
            {
                throw new ArgumentException("ZIP path cannot be null or empty", nameof(zipPath));
            }

            if (string.IsNullOrWhiteSpace(extractPath))
            {
                throw new ArgumentException("Extract path cannot be null or empty", nameof(extractPath));
            }

            // A missing zip throws rather than returning false, because this check is outside the
            // try.
            if (!File.Exists(zipPath))
            {
                throw new FileNotFoundException($"Template ZIP file not found: {zipPath}");
            }

            try
            {
                return await Core.Utils.ZipArchiveSafeExtractor.ExtractAsync(zipPath, extractPath, ct);
            }
            catch (Exception)
            {
                // Any extractor exception becomes false, and the caller turns it into its own
                // "Failed to extract" exception.
                return false;
            }
        }

        public async Task<string> DownloadAndPrepareTemplateAsync(string templateKey, int revitVersion, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(templateKey))
                throw new ArgumentException("Template key cannot be null or empty", nameof(templateKey));

            // These are declared outside the try so the catch can clean up; if failure comes
            // before step 2 they stay null, and File.Exists and Directory.Exists return false for
            // null, so cleanup does nothing.
            string tempZipPath = null, extractPath = null;
            try
            {

                // Step 1: Get template download information
                var templateDetails = await GetTemplateDetailsAsync(templateKey, ct);
                // A null result or a blank URL stops here, before any paths are created.
                if (templateDetails == null || string.IsNullOrWhiteSpace(templateDetails.PresignedUrl))
                {
                    throw new InvalidOperationException("Failed to retrieve template download information.");
                }
                // Step 2: Create safe temporary paths
                var safePath = GetShortTempPath(templateDetails.TemplateKey);
                // The zip and the folder share one base name, for example ...\NF\abc_143015.zip
                // beside the folder ...\NF\abc_143015.
                tempZipPath = safePath + ".zip";
                extractPath = safePath;

                // Step 3: Download the template
                var downloadSuccess = await DownloadTemplateAsync(templateDetails.PresignedUrl, tempZipPath, ct);
                // A false download result is turned into an exception, so the catch block removes
                // any partial file.
                if (!downloadSuccess)
                {
                    throw new InvalidOperationException("Failed to download template file.");
                }

                // Step 4: Extract the template
                var extractSuccess = await ExtractTemplateAsync(tempZipPath, extractPath, ct);
                if (!extractSuccess)
                {
                    throw new InvalidOperationException("Failed to extract template file.");
                }

                // Step 5: Find .rte files in the extracted content
                var rteFiles = Directory.GetFiles(extractPath, "*.rte", SearchOption.AllDirectories);

                if (rteFiles.Length == 0)
                {
                    // If no .rte files found, count all files for the error message
                    var allFiles = Directory.GetFiles(extractPath, "*", SearchOption.AllDirectories);

                    // The total file count is included only to describe what the archive did hold.
                    throw new InvalidOperationException($"No Revit template file .rte found in the downloaded template. Found {allFiles.Length} files total.");
                }

                // Step 6: Select the best template file using centralized logic
                var bestTemplateFile = RevitVersionHelper.SelectBestTemplateFile(rteFiles, revitVersion);

                // Step 7: Cleanup
                if (File.Exists(tempZipPath))
                {
                    // Only the zip is deleted; the extracted folder must remain because the
                    // returned file lives inside it.
                    File.Delete(tempZipPath);
                }

                return bestTemplateFile;
            }
            catch (Exception)
            {
                // A failed attempt leaves neither the download nor the extracted files behind.
                if (File.Exists(tempZipPath)) File.Delete(tempZipPath);
                // Recursive delete removes the extracted folder with all its contents.
                if (Directory.Exists(extractPath)) Directory.Delete(extractPath, true);
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        public bool ValidateTemplate(Template template)
        {
            if (template == null)
            {
                return false;
            }

            // A template is valid only when its key is not blank and it is active; a null template
            // is invalid.
            return !string.IsNullOrWhiteSpace(template.Key) && template.Active;
        }

        private string GetShortTempPath(string templateKey)
        {
            // Create very short paths to avoid Windows 260 character limit
            var tempRoot = Path.Combine(Path.GetTempPath(), "NF");

            // Use very short names
            var timestamp = DateTime.Now.ToString("HHmmss");

            // Keys longer than 20 characters are cut to their first 20, so a 25-character key
            // keeps only its first 20 characters in the folder name.
            var directoryName = templateKey.Length > 20 ? templateKey.Substring(0, 20) : templateKey;
            var folderName = $"{directoryName}_{timestamp}"; // up to 27 chars (20 + 1 + 6)

            return Path.Combine(tempRoot, folderName);
        }

        /// <summary>
        /// Filters templates by user's language and unit system preferences using key pattern matching
        /// </summary>
        private IEnumerable<Template> FilterTemplatesByUserSettings(IEnumerable<Template> templates, string language, string unitSystem)
        {
            var normalizedLanguage = LanguageHelper.NormalizeLanguage(language);
            // Only "Imperial", in any letter case, maps to imperial; any other value, such as
            // "SI", is treated as metric.
            var normalizedUnitSystem = unitSystem.Equals("Imperial", StringComparison.OrdinalIgnoreCase) ? "imperial" : "metric";
            return templates.Where(template =>
            {
                // A null key becomes an empty string, so Contains does not throw on it.
                var key = template.Key?.ToLowerInvariant() ?? "";

                var hasLanguage = key.Contains(normalizedLanguage.ToLowerInvariant());
                var hasUnitSystem = key.Contains(normalizedUnitSystem);

                // Both tokens must appear as substrings of the lowercased key; for example,
                // "xx_metric_arch" matches when the normalized language is "xx" and the unit
                // system is metric.
                return hasLanguage && hasUnitSystem;
            });
        }
    }
}
