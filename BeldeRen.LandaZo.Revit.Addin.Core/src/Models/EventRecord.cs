/*
 * Root object of a tracked event: a type string, the user's id as AnonymousId, and optional
 * sections. EventRecordBuilder fills only the sections each event type needs and leaves the rest
 * null.
 */
using Newtonsoft.Json;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class EventRecord
    {
        [JsonProperty("EventType")]
        public string EventType { get; set; }

        [JsonProperty("AnonymousId")]
        public string AnonymousId { get; set; }

        [JsonProperty("Environment")]
        public EventEnvironment Environment { get; set; }

        [JsonProperty("Document")]
        public EventDocument Document { get; set; }

        /// <summary>
        /// Set only for family_inserted events; Template is set only for create_from_template.
        /// </summary>
        [JsonProperty("SelectionContext")]
        public EventSelectionContext SelectionContext { get; set; }

        [JsonProperty("Family")]
        public EventFamily Family { get; set; }

        [JsonProperty("Template")]
        public EventTemplate Template { get; set; }
    }
}
