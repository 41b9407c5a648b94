using BeldeRen.LandaZo.Revit.Addin.Core.Enums;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    /// <summary>
    /// A filter condition comparing FieldName against Value using the chosen FilterType.
    /// </summary>
    public class ScheduleFilterConfig
    {
        public string FieldName { get; set; }
        public FilterType FilterType { get; set; }
        public string Value { get; set; }
    }
}
