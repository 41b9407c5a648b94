/*
 * Stands in for the HTTP API client, returning canned results after a fixed half-second delay. GET
 * and POST trim whitespace and slashes from the route, return a new default-constructed TResponse
 * for any non-empty route, and throw a 404 ApiClientException for an empty one. A POST to Logs
 * returns an anonymous success object when TResponse is object. PUT, PATCH, DELETE and downloads
 * throw 405 immediately.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Exceptions;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    public class MockApiClient : IApiClient
    {
        // Simulate network delay for realistic testing
        private const int NetworkDelayMs = 500;

        public async Task<TResponse> GetAsync<TResponse>(
            string route,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            await Task.Delay(NetworkDelayMs);

            // Example: " /families/ " becomes "families"; null, "/" and whitespace all become
            // empty and reach the 404 below.
            route = (route ?? string.Empty).Trim().Trim('/');

            if (!string.IsNullOrEmpty(route)) {
                // Needs a public parameterless constructor; for a type without one, such as
                // string, this throws MissingMethodException instead of returning.
                return Activator.CreateInstance<TResponse>();
            }
            
            // Test 404 behavior
            throw new ApiClientException(404, "Resource not found");
        }

        public async Task<TResponse> PostAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            await Task.Delay(NetworkDelayMs);

            route = (route ?? string.Empty).Trim().Trim('/');

            // The match is case-sensitive, so "logs" falls through to the generic branch below.
            if (route == "Logs")
            { 
                var eventRecord = body as EventRecord;

                // Handle specific response types
                if (typeof(TResponse) == typeof(object))
                {
                    // Only an exact object TResponse takes this path; any other type gets a
                    // default-constructed instance on the next line.
                    return (TResponse)(object)new { Success = true, Message = "Event logged successfully" };
                }

                return Activator.CreateInstance<TResponse>();
            }

            if (!string.IsNullOrEmpty(route))
            {
                return Activator.CreateInstance<TResponse>();
            }

            // Test 404 behavior
            throw new ApiClientException(404, "Resource not found");

            
        }

        // PUT operation
        public Task<TResponse> PutAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            throw new ApiClientException(405, "Method not implemented in mock");
        }

        // PATCH operation  
        public Task<TResponse> PatchAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            throw new ApiClientException(405, "Method not implemented in mock");
        }

        // DELETE operation
        public Task DeleteAsync(
            string route,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            throw new ApiClientException(405, "Method not implemented in mock");
        }

        /// <summary>
        /// Downloads are not simulated; unlike ApiClient, which reports failure as false, this
        /// throws from the call itself.
        /// </summary>
        public Task<bool> DownloadFileAsync(string url, string targetPath, CancellationToken ct = default)
        {
            throw new ApiClientException(405, "Method not implemented in mock");
        }
    }
}
