/*
 * JSON models for the types endpoint: a list of unit systems, each with an id, code, gauges and
 * end types, plus UiName, a pair of language and value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class TypesApiResponse
    {
        /// <summary>
        /// The JSON field names come from JsonProperty, not from the C# property names.
        /// </summary>
        [JsonProperty("unitSystems")]
        public List<UnitSystem> UnitSystems { get; set; }
    }

    public class UnitSystem
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("gauges")]
        public List<Gauge> Gauges { get; set; }

        [JsonProperty("endTypes")]
        public List<EndType> EndTypes { get; set; }
    }

    public class UiName
    {
        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
