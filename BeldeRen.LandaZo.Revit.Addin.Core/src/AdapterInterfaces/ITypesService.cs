/*
 * Loads the types payload: unit systems with their gauges and end types.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface ITypesService
    {
        Task<TypesApiResponse> GetTypesAsync();
    }
}
