/*
 * Carries a user id serialized under the snake-case key "user_id".
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EventUser
    {
        [JsonProperty("user_id")]
        public string UserId { get; set; }
    }
}
