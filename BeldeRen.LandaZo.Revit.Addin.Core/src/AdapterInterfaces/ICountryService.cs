/*
 * Provides the country list from a cache, a default country, a check whether countries are loaded,
 * and a call that clears that cache.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface ICountryService
    {
        Task<IEnumerable<CountryInfo>> GetCachedCountriesAsync(CancellationToken ct = default);
        Task<CountryInfo> GetDefaultCountryAsync(CancellationToken ct = default);
        bool AreCountriesLoaded();
        void ClearCache();
    }
}
