using System;
using System.Linq;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Utils
{
    /// <summary>
    /// Utility class for Revit version handling and template file selection.
    /// </summary>
    public static class RevitVersionHelper
    {
        /// <summary>
        /// Extracts the major version number from a Revit version string.
        /// Example: "2024.0.38" -> 2024
        /// </summary>
        /// <param name="versionString">Version string in format "YYYY.N.NN"</param>
        /// <returns>Major version number, or 0 if parsing fails</returns>
        public static int GetRevitVersion(string versionString)
        {
            try
            {
                if (!string.IsNullOrEmpty(versionString))
                {
                    // Only the text before the first dot counts: "2024" parses to 2024, while
                    // "R2024.1" or "" give 0.
                    var parts = versionString.Split('.');
                    if (parts.Length > 0 && int.TryParse(parts[0], out int majorVersion))
                    {
                        return majorVersion;
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Selects the best matching template file based on Revit major version.
        /// Prioritizes exact version matches and safely falls back to the first available file.
        /// </summary>
        /// <param name="templateFiles">Array of available template file paths</param>
        /// <param name="revitVersion">Major Revit version number (e.g. 2026)</param>
        /// <returns>Path to the best matching template file</returns>
        public static string SelectBestTemplateFile(string[] templateFiles, int revitVersion)
        {
            // An empty array is rejected because the fallback below indexes the first element.
            if (templateFiles == null || templateFiles.Length == 0)
                throw new ArgumentException("Template files array cannot be null or empty", nameof(templateFiles));

            // Prioritize exact matches: e.g. "API_REVIT_2026.rvt"
            var exactMatch = templateFiles.FirstOrDefault(f =>
                System.IO.Path.GetFileName(f).Contains($"_{revitVersion}."));

            if (!string.IsNullOrEmpty(exactMatch))
                return exactMatch;

            // Fallback to the first file if no exact match is found
            // (Prevents immediate crashes if the user is on a brand new Revit release 
            // and templates haven't been updated for it yet).
            return templateFiles[0];
        }
    }
}
