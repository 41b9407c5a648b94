namespace BeldeRen.LandaZo.Revit.Addin.Core.Helpers
{
    public static class FileNameHelper
    {
        /// <summary>
        /// Sanitizes a filename by removing invalid characters for NTFS.
        /// </summary>
        /// <param name="fileName">The filename to sanitize</param>
        /// <returns>A sanitized filename safe for NTFS filesystems</returns>
        public static string SanitizeFileName(string fileName)
        {
            // Null, empty or whitespace input gets the default report name.
            if (string.IsNullOrWhiteSpace(fileName))
                return "Belderen_Duct_Report";

            var invalid = System.IO.Path.GetInvalidFileNameChars();
            var sanitized = fileName;

            // Each invalid character becomes an underscore, so "a/b:c" becomes "a_b_c".
            foreach (var c in invalid)
                sanitized = sanitized.Replace(c, '_');

            // NTFS and network drives don't like trailing dots
            sanitized = sanitized.TrimEnd('.');

            // If after sanitization it's empty, use default name
            if (string.IsNullOrWhiteSpace(sanitized))
                sanitized = "Belderen_Duct_Report";

            return sanitized;
        }
    }
}
