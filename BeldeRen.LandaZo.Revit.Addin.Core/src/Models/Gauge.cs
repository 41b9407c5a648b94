/*
 * One gauge option from catalog JSON with id, code, default flag and UiName list; unlike EndType,
 * it nests no further options.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class Gauge
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("default")]
        public bool Default { get; set; }

        [JsonProperty("uiNames")]
        public List<UiName> UiNames { get; set; }
    }
}
