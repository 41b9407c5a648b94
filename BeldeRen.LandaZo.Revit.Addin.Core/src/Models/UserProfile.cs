/*
 * Mutable user profile covering identity, company, country id, unit system and language
 * preferences, anonymity and location. It also keeps the last used end type, material and gauge,
 * and creation and modification timestamps.
 */
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
#pragma warning disable CS8618 // Non-nullable property must contain a value
    public class UserProfile
    {
        // Identity
        public Guid UserId { get; set; }
        /// <summary>
        /// Username, Email, Company, Location and the Last* fields start null; warning CS8618 is
        /// suppressed for them.
        /// </summary>
        public string Username { get; set; }
        public string Email { get; set; }

        // Company name
        public string Company { get; set; }

        // Country reference
        public int CountryId { get; set; }

        // Preferences
        public string UnitSystem { get; set; }
        public string Language { get; set; }

        // UI state
        public bool Anonymous { get; set; }
        public string Location { get; set; }

        // Last used selection
        public string LastEndType { get; set; }
        public string LastMaterial { get; set; }
        public string LastGauge { get; set; }

        // Timestamps
        public DateTime CreatedDate { get; set; }
        public DateTime LastModifiedDate { get; set; }

        // Default constructor
        public UserProfile()
        {
            // A new profile has an empty user id, language EN and unit system Metric until these
            // are set.
            this.UserId = Guid.Empty;
            // UtcNow is read twice, so the two timestamps can differ by a few ticks.
            this.CreatedDate = DateTime.UtcNow;
            this.LastModifiedDate = DateTime.UtcNow;
            this.Anonymous = false;
            this.Language = "EN";
            this.UnitSystem = "Metric";
        }
    }
#pragma warning restore CS8618
}
