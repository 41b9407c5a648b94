using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using System;
using System.Reflection;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Implementation of IAddinInfoService that retrieves information from the actual addin assembly.
    /// </summary>
    public class AddinInfoService : IAddinInfoService
    {
        public string GetAddinVersion()
        {
            try
            {
                // Falls back to "1.0.0" when the assembly carries no version or reading it throws,
                // so callers always get a version string.
                return Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0";
            }
            catch
            {
                return "1.0.0";
            }
        }
    }
}
