/*
 * Selection details attached to family_inserted events; Gauge is null for Metric selections, and
 * the JSON keys repeat the Pascal-case property names.
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EventSelectionContext
    {
        [JsonProperty("EndType")]
        public string EndType { get; set; }

        [JsonProperty("Material")]
        public string Material { get; set; }

        [JsonProperty("Gauge")]
        public string Gauge { get; set; }

        [JsonProperty("Category")]
        public string Category { get; set; }

        [JsonProperty("BundleKey")]
        public string BundleKey { get; set; }
    }
}
