/*
 * Event payload part carrying the document title under the key "DocTitle".
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EventDocument
    {
        [JsonProperty("DocTitle")]
        public string DocTitle { get; set; }
    }
}
