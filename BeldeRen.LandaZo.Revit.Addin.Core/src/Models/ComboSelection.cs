/*
 * Immutable selection of end type, material, gauge, unit system and language, with a validity
 * check and a lower-case key built from the fields.
 */
namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class ComboSelection
    {
        public string EndType { get; }
        public string Material { get; }
        public string Gauge { get; }
        public string UnitSystem { get; }
        public string Language { get; }

        public ComboSelection(string endType, string material, string gauge, string unitSystem, string language)
        {
            EndType = endType;
            Material = material;
            Gauge = gauge;
            UnitSystem = unitSystem;
            Language = language;
        }

        /// <summary>
        /// End type, material and unit system must be non-blank; gauge is required only when the
        /// unit system is "Imperial" in any letter case, so a Metric selection without a gauge
        /// passes.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(EndType) &&
                !string.IsNullOrWhiteSpace(Material) &&
                !string.IsNullOrWhiteSpace(UnitSystem) &&
                (!UnitSystem.Equals("Imperial", System.StringComparison.OrdinalIgnoreCase) ||
                 !string.IsNullOrWhiteSpace(Gauge));
        }

        /// <summary>
        /// Gauge enters the key only for Imperial, e.g. Imperial/English/A/Steel/26 gives
        /// "imperial|english|a|steel|26", while Metric ends with an empty segment,
        /// "metric|english|a|steel|".
        /// </summary>
        public string GetSelectionKey()
        {
            var gaugeKey = UnitSystem.Equals("Imperial", System.StringComparison.OrdinalIgnoreCase)
                ? (Gauge ?? string.Empty)
                : string.Empty;

            return ($"{UnitSystem}|{Language}|{EndType}|{Material}|{gaugeKey}")
                .ToLowerInvariant();
        }
    }
}
