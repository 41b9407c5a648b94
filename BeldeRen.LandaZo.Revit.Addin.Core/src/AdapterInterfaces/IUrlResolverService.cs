using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Builds URLs for the "About us" and "Contact us" pages from the given
    /// language, unit system and country id.
    /// </summary>
    public interface IUrlResolverService
    {
        Task<string> GetAboutUsUrlAsync(string language, string unitSystem, int countryId);
        Task<string> GetContactUsUrlAsync(string language, string unitSystem, int countryId);
    }
}
