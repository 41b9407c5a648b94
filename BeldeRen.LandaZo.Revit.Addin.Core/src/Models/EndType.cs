/*
 * One end-type option read from catalog JSON: numeric id, code, default flag, UiName list, and the
 * Material options nested beneath it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EndType
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("default")]
        public bool Default { get; set; }

        [JsonProperty("uiNames")]
        public List<UiName> UiNames { get; set; }

        [JsonProperty("materials")]
        public List<Material> Materials { get; set; }
    }
}
