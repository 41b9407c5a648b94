/*
 * Event payload part naming the inserted family and its symbol, under Pascal-case JSON keys.
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EventFamily
    {
        [JsonProperty("FamilyName")]
        public string FamilyName { get; set; }

        [JsonProperty("SymbolName")]
        public string SymbolName { get; set; }
    }
}
