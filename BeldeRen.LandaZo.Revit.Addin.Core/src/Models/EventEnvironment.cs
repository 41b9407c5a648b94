/*
 * Event payload part holding add-in and Revit version strings, under JSON keys matching the
 * Pascal-case property names.
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EventEnvironment
    {
        [JsonProperty("AddinVersion")]
        public string AddinVersion { get; set; }

        [JsonProperty("RevitVersion")]
        public string RevitVersion { get; set; }
    }
}
