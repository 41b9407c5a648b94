/*
 * Builds the bundle key for a ComboSelection by normalizing unit system, language, end type and
 * material, then joining the non-empty parts with underscores. Imperial selections also get a
 * gauge part at the end.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Helpers
{
    public static class BundleHelper
    {
        public static string BuildBundleKey(ComboSelection selection)
        {
            if (selection == null)
                throw new System.ArgumentNullException(nameof(selection));

            // The order is fixed: unit system, language, end type, material, so "Metric", "EN",
            // "Flanged", "Galvanized Steel" gives metric_en_flanged_galvanized_steel.
            var parts = new[]
            {
                NormalizeValue(selection.UnitSystem),
                NormalizeValue(selection.Language),
                NormalizeValue(selection.EndType),
                NormalizeValue(selection.Material)
            };

            if (selection.UnitSystem.Equals("Imperial", System.StringComparison.OrdinalIgnoreCase))
            {
                var partsWithGauge = new string[parts.Length + 1];
                System.Array.Copy(parts, partsWithGauge, parts.Length);
                // A null Gauge falls back to standard; an empty or blank gauge normalizes to an
                // empty string and is dropped by the filter below.
                partsWithGauge[parts.Length] = NormalizeValue(selection.Gauge ?? "standard");

                return string.Join("_", System.Linq.Enumerable.Where(partsWithGauge, p => !string.IsNullOrEmpty(p)));
            }

            return string.Join("_", System.Linq.Enumerable.Where(parts, p => !string.IsNullOrEmpty(p)));
        }

        public static string NormalizeValue(string value)
        {
            // Only the space character is replaced, so " Galvanized Steel " trims to "galvanized
            // steel" and then becomes galvanized_steel.
            return (value ?? string.Empty).Trim().ToLowerInvariant().Replace(" ", "_");
        }
    }
}
