using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// HTTP client used by core business services to talk to the API endpoints.
    /// Responses are returned as the requested type. Headers are passed per-request
    /// rather than held in the client.
    /// </summary>
    public interface IApiClient
    {
        /// <summary>
        /// Headers are supplied per call; null means none. The route is relative to the client's
        /// base address.
        /// </summary>
        Task<TResponse> GetAsync<TResponse>(
            string route,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default);

        Task<TResponse> PostAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default);

        Task<TResponse> PutAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default);

        Task<TResponse> PatchAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default);

        Task DeleteAsync(
            string route,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default);

        /// <summary>
        /// Takes a full URL rather than a route, so presigned links can be fetched directly;
        /// returns false on failure.
        /// </summary>
        Task<bool> DownloadFileAsync(
            string url,
            string targetPath,
            CancellationToken ct = default);
    }
}
