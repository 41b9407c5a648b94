namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Writes a CSV string to disk and returns the written path, or reports an error.
    /// </summary>
    public interface ICsvFileWriter
    {
        /// <summary>
        /// Returns the written path; error is set when writing fails.
        /// </summary>
        string WriteCsv(string folder, string fileNameWithoutExtension, string csvContent, out string error);
    }
}
