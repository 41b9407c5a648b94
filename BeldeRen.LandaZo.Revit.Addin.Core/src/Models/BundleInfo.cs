using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    /// <summary>
    /// Describes a single family resource bundle entry returned by the catalog endpoint.
    /// </summary>
    public class BundleInfo
    {
        /// <summary>
        /// A bundle's catalog key, paired with an integer version.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }
    }
}
