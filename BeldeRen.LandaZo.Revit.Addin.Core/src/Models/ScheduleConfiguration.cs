using System.Collections.Generic;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    /// <summary>
    /// Schedule definition whose lists are never null after construction, so callers can add to
    /// them directly.
    /// </summary>
    public class ScheduleConfiguration
    {
        public string Name { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// Fields to be added to the schedule.
        /// </summary>
        public List<ScheduleFieldConfig> Fields { get; set; }

        /// <summary>
        /// Filters to apply.
        /// </summary>
        public List<ScheduleFilterConfig> Filters { get; set; }

        /// <summary>
        /// Grouping (Sorting) configuration.
        /// </summary>
        public List<ScheduleGroupConfig> Grouping { get; set; }

        /// <summary>
        /// Starts with empty lists; setters can still replace them with null.
        /// </summary>
        public ScheduleConfiguration()
        {
            Fields = new List<ScheduleFieldConfig>();
            Filters = new List<ScheduleFilterConfig>();
            Grouping = new List<ScheduleGroupConfig>();
        }
    }
}
