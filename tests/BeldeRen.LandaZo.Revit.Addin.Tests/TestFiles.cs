/*
 * Writes a small JSON project into a new host folder and returns its path. The project number is
 * "P-" plus the name, and any element JSON given is placed in the elements array.
 */
using System.IO;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    /// <summary>Project files in the Revit stand-in's format.</summary>
    internal static class TestFiles
    {
        public static string Project(AddinHost host, string name, string elementsJson = "")
        {
            var path = Path.Combine(host.NewFolder("projects"), name + ".rvt");
            File.WriteAllText(path, "{ \"projectNumber\": \"P-" + name + "\", \"elements\": [" + elementsJson + "] }");
            return path;
        }
    }
}
