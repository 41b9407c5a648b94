using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace BeldeRen.LandaZo.Revit.Addin.Adapter;

/// <summary>
/// Service for loading and managing Duplicate Types Actions from the Types API endpoint
/// </summary>
public class TypesService : ITypesService
{
    private readonly IApiClient _apiClient;
    /// <summary>
    /// A null response is stored as null, so the next call fetches again instead of serving it from
    /// cache.
    /// </summary>
    private TypesApiResponse? _cachedResponse;
    private DateTime _cacheTimestamp;
    private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Initializes a new instance of the TypesService class with dependency injection.
    /// </summary>
    /// <param name="apiClient">API client for handling API operations</param>
    public TypesService(IApiClient apiClient)
    {
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
    }

    /// <summary>
    /// Initializes a new instance of the TypesService class with default dependencies.
    /// </summary>
    public TypesService() : this(new ApiClient())
    {
    }

    /// <summary>
    /// Gets all available types from the Types API endpoint.
    /// </summary>
    /// <returns>TypesApiResponse containing all available Action enum values</returns>
    public async Task<TypesApiResponse?> GetTypesAsync()
    {
        try
        {
            // Return cached data if it's still valid
            if (_cachedResponse != null && DateTime.UtcNow - _cacheTimestamp < _cacheExpiration)
            {
                return _cachedResponse;
            }

            // Load from API
            var response = await _apiClient.GetAsync<TypesApiResponse>("Types/");
            _cachedResponse = response;
            _cacheTimestamp = DateTime.UtcNow;
            
            return response;
        }
        catch (Exception)
        {
            // Every exception, including deserialization errors, is reduced to null, so callers
            // cannot tell failure from an empty result.
            return null;
        }
    }
}
