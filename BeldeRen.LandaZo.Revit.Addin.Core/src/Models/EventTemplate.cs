/*
 * Names the template used, serialized under the lower-case key "key".
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EventTemplate
    {
        [JsonProperty("key")]
        public string Key { get; set; }
    }
}
