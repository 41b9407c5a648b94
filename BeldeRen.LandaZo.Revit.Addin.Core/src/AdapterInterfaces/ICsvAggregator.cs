namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Merges N (sectionTitle, csvContent) blocks into a single CSV document.
    /// </summary>
    public interface ICsvAggregator
    {
        /// <summary>
        /// Blocks appear in the output in array order, each under its title.
        /// </summary>
        string BuildAggregatedCsv((string title, string csv)[] blocks);
    }
}
