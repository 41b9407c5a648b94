using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Utils
{
    /// <summary>
    /// Service for loading and caching country data from the external API.
    /// Thread-safe implementation with lazy loading and fallback to default country.
    /// </summary>
    public class CountryService : ICountryService
    {
        private readonly IApiClient _apiClient;

        private List<CountryInfo> _cachedCountries;
        private readonly object _lockObject = new object();

        public CountryService(IApiClient apiClient)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        /// <summary>
        /// Gets all countries from the API. Data is cached after the first load.
        /// Throws exceptions directly - callers are responsible for fallback handling.
        /// </summary>
        public async Task<IEnumerable<CountryInfo>> GetCachedCountriesAsync(CancellationToken ct = default)
        {
            // Return cached data if available
            lock (_lockObject)
            {
                // An empty cached list counts as not loaded, so the next call goes back to the
                // API.
                if (_cachedCountries != null && _cachedCountries.Any())
                {
                    return _cachedCountries;
                }
            }

            // The lock is released across the await, so two callers arriving together may both
            // call the API; the last one to finish replaces the cache.
            try
            {
                // Load from API
                var countries = await _apiClient.GetAsync<List<CountryInfo>>("/Countries", null, ct);

                // An empty list is treated as a failure, so it is never cached and the next call
                // retries.
                if (countries == null || !countries.Any())
                {
                    throw new InvalidOperationException("API returned empty or null countries list");
                }

                // Cache the successfully loaded countries
                lock (_lockObject)
                {
                    // A copy is stored so later changes to the list the API returned do not alter
                    // the cache.
                    _cachedCountries = new List<CountryInfo>(countries);
                    return _cachedCountries;
                }
            }
            catch (Exception ex)
            {
                // Let the exception bubble up to the caller
                throw;
            }
        }

        /// <summary>
        /// Gets the default country from the cached countries.
        /// </summary>
        public async Task<CountryInfo> GetDefaultCountryAsync(CancellationToken ct = default)
        {
            var countries = await GetCachedCountriesAsync(ct);
            // Takes the first entry flagged default; if none is flagged, falls back to the first
            // country. Only null if the list were empty, which the loader rejects.
            return countries.FirstOrDefault(c => c.IsDefault == true) ?? countries.FirstOrDefault();
        }

        /// <summary>
        /// Checks if countries are currently cached.
        /// </summary>
        public bool AreCountriesLoaded()
        {
            lock (_lockObject)
            {
                // Same rule as the cache check in GetCachedCountriesAsync: null or empty both mean
                // not loaded.
                return _cachedCountries != null && _cachedCountries.Any();
            }
        }

        /// <summary>
        /// Clears the cached countries, forcing a reload on next access.
        /// </summary>
        public void ClearCache()
        {
            lock (_lockObject)
            {
                _cachedCountries = null;
            }
        }
    }
}
