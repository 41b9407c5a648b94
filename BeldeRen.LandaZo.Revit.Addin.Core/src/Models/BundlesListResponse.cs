using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    /// <summary>
    /// Represents the response payload when requesting the contents of the resource catalogue.
    /// </summary>
    public class BundlesListResponse
    {
        /// <summary>
        /// Null if the payload omits "bundles"; no default list is created.
        /// </summary>
        [JsonProperty("bundles")]
        public List<BundleInfo> Bundles { get; set; }
    }
}
