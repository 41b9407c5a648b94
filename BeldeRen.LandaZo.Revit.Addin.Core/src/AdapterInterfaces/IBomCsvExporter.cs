namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Builds the CSV payload for a BOM schedule. The object-typed parameter
    /// decouples the interface from Autodesk.Revit.DB.ViewSchedule so
    /// core doesn't need to reference the Revit API; the platform implementation
    /// casts internally.
    /// </summary>
    public interface IBomCsvExporter
    {
        /// <summary>
        /// Schedule is passed as object; implementations cast it to ViewSchedule.
        /// </summary>
        string ExportScheduleToCsv(object schedule);
    }
}
