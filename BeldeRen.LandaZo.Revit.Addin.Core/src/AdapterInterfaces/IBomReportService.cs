namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Orchestrates generation of the BOM (Bill of Materials) CSV report from a
    /// Revit document. The document is passed as object to keep the Revit API
    /// reference out of Core; the platform implementation casts internally to
    /// Autodesk.Revit.DB.Document.
    /// </summary>
    public interface IBomReportService
    {
        /// <summary>
        /// On true fullPath holds the written file; on false errorMessage explains why.
        /// </summary>
        bool GenerateBomReport(string reportName, string outputFolder, object document, out string fullPath, out string errorMessage);
    }
}
