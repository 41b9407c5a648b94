using BeldeRen.LandaZo.Revit.Addin.Core.Enums;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    /// <summary>
    /// One column of a schedule; when IsCustomParameter is true the field is identified by
    /// CustomParameterName, otherwise by BuiltInParameter.
    /// </summary>
    public class ScheduleFieldConfig
    {
        public string FieldName { get; set; }
        public string? BuiltInParameter { get; set; }
        public string? CustomParameterName { get; set; }
        public bool IsCustomParameter { get; set; }
        public ScheduleFieldType FieldType { get; set; }
    }
}
