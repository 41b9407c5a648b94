/*
 * Carries the user fields sent to the API, serialized by Newtonsoft.Json under the
 * lower-camel-case names given in each JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class ApiUserRequest
    {
        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("anonymous")]
        public bool Anonymous { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// A plain int, so an unset value serializes as 0.
        /// </summary>
        [JsonProperty("countryId")]
        public int CountryId { get; set; }
    }
}
