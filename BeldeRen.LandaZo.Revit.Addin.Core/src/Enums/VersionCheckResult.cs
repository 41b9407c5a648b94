/*
 * Outcome of a bundle version check; Unknown is the zero default.
 */
namespace BeldeRen.LandaZo.Revit.Addin.Core.Enums
{
    public enum VersionCheckResult
    {
        Unknown,
        NoUpdateAvailable,
        UpdateAvailable
    }
}
