namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Provides addin metadata (version) the core needs
    /// but the platform layer is responsible for resolving.
    /// </summary>
    public interface IAddinInfoService
    {
        /// <summary>
        /// Returns the addin version string, resolved by the platform layer.
        /// </summary>
        string GetAddinVersion();
    }
}
