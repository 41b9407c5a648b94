using BeldeRen.LandaZo.Revit.Addin.Core.Enums;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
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
