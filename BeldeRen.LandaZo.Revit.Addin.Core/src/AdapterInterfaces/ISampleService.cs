/*
 * Exposes the host application's current view as an ElementModel.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Models;


namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface ISampleService
    {
        ElementModel GetCurrentView();
    }
}
