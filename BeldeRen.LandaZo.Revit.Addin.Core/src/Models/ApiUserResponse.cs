/*
 * Holds user fields returned by the API; unlike the request type it has no JsonProperty
 * attributes, so JSON names are matched against the property names themselves.
 */
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class ApiUserResponse
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string UnitSystem { get; set; }
        public string Language { get; set; }
        public bool Anonymous { get; set; }
        public string Location { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
