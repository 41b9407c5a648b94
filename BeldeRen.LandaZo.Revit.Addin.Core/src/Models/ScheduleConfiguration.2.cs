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

    /// <summary>
    /// A filter condition comparing FieldName against Value using the chosen FilterType.
    /// </summary>
    public class ScheduleFilterConfig
    {
        public string FieldName { get; set; }
        public FilterType FilterType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Grouping and sorting rule for one field; header, footer and blank line flags control rows
    /// added around each group.
    /// </summary>
    public class ScheduleGroupConfig
    {
        public string FieldName { get; set; }
        public bool IsHeader { get; set; }
        public bool IsFooter { get; set; }
        public bool IsSubGroup { get; set; }
        public SortOrder SortOrder { get; set; }
        public bool ItemizeEveryInstance { get; set; }
        public bool BlankLine { get; set; }
    }
}
