namespace BeldeRen.LandaZo.Revit.Addin.Core.Enums
{
    /// <summary>
    /// Enum representing the type of schedule field.
    /// </summary>
    public enum ScheduleFieldType
    {
        Instance,
        Type,
        Calculated,
        Count,
        Material
    }
}
