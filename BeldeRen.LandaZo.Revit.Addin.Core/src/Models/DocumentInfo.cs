/*
 * Immutable document description; each omitted or null argument becomes the literal "N/A", so none
 * of the four properties is ever null.
 */
namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class DocumentInfo
    {
        public string Title { get; }
        public string FilePath { get; }
        public string RevitVersion { get; }
        public string ProjectNumber { get; }

        /// <summary>
        /// Empty strings are kept as given; only null is replaced.
        /// </summary>
        public DocumentInfo(string title = null, string filePath = null, string revitVersion = null, string projectNumber = null)
        {
            Title = title ?? "N/A";
            FilePath = filePath ?? "N/A";
            RevitVersion = revitVersion ?? "N/A";
            ProjectNumber = projectNumber ?? "N/A";
        }
    }
}
