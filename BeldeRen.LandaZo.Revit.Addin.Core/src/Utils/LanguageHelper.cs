using System;
using System.Globalization;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Utils
{
    /// <summary>
    /// Utility class for language normalization and culture conversion.
    /// </summary>
    public static class LanguageHelper
    {
        /// <summary>
        /// Normalizes a language string to a standard format.
        /// Handles variations like "en", "en-US", "English", "de", "de-DE", "German", etc.
        /// </summary>
        public static string NormalizeLanguage(string language)
        {
            // Null, empty or blank input falls back to English.
            if (string.IsNullOrWhiteSpace(language))
                return "English";

            var normalized = language.Trim();

            // Handle common variations
            switch (normalized.ToLowerInvariant())
            {
                case "en":
                case "en-us":
                case "english":
                    return "English";

                case "de":
                case "de-de":
                case "deutsch":
                case "german":
                    return "German";

                case "da":
                case "da-dk":
                case "dansk":
                case "danish":
                    return "Danish";

                case "sv":
                case "sv-se":
                case "svenska":
                case "swedish":
                    return "Swedish";

                // Unknown values pass through with only the first letter raised, e.g. "french"
                // becomes "French", "fr-FR" stays "Fr-FR".
                default:
                    // Return capitalized version as-is
                    return normalized.Substring(0, 1).ToUpperInvariant() + normalized.Substring(1);
            }
        }

        /// <summary>
        /// Gets a CultureInfo from a language string.
        /// </summary>
        public static CultureInfo GetCultureFromLanguage(string language)
        {
            var normalized = NormalizeLanguage(language);

            // Only the four known names map to cultures; any other value, including pass-through
            // ones like "French", gets en-US.
            switch (normalized)
            {
                case "German":
                    return new CultureInfo("de-DE");
                case "Swedish":
                    return new CultureInfo("sv-SE");
                case "Danish":
                    return new CultureInfo("da-DK");
                default:
                    return new CultureInfo("en-US");
            }
        }
    }
}
