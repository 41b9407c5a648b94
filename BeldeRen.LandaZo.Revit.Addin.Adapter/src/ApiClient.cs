/*
 * Sends JSON requests to a configured web API over one process-wide HttpClient, and turns failed
 * responses into an ApiClientException carrying the status code and a user-facing message.
 * GetAsync, PostAsync and PatchAsync share one flow: they strip any leading slash from the route,
 * copy the caller's headers onto the request and send it. They then read the whole body as a
 * string and either deserialize it with Json.NET or map the status through MapError, which falls
 * back to BuildError for codes it does not name. Downloads stream into a temporary sibling file
 * that then replaces the target, and they use the keyed client only for the API's own host. PUT
 * and DELETE throw at once.
 */
using BeldeRen.LandaZo.Revit.Addin.Core;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Exceptions;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using Autodesk.Revit.DB;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// HTTP client for the BeldeRen API; every instance shares one static HttpClient, so the base
    /// address and API key are set once per process.
    /// </summary>
    public sealed class ApiClient : IApiClient, IDisposable
    {
        /// <summary>
        /// Built in the static initializer, so configuration is read on first use of the type; any
        /// exception thrown while building it surfaces as a TypeInitializationException on that and
        /// every later use of ApiClient.
        /// </summary>
        private static readonly HttpClient _http = CreateHttpClient();
        // Downloads from any other host go through this client, which carries no API key.
        private static readonly HttpClient _foreignHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Creates the keyed client: a base address from configuration forced to end with a slash,
        /// a fixed 15-second timeout, and the API key as a default header.
        /// </summary>
        private static HttpClient CreateHttpClient()
        {
            // Ensure modern TLS is used
            try
            {
                // The |= keeps whatever protocols were already enabled and adds TLS 1.2; any
                // failure here is ignored, so client creation still proceeds.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }
            catch { }

            var apiBaseUrl = CoreConstantsManager.GetValue("ApiBaseUrl");
            // Example: a base ending in /prod becomes /prod/, so the relative route items resolves
            // to /prod/items instead of replacing the prod segment.
            if (!apiBaseUrl.EndsWith("/"))
                apiBaseUrl = apiBaseUrl + "/";

            // IMPORTANT: ensure base address ends with a slash so relative routes append correctly
            var client = new HttpClient
            {
                BaseAddress = new Uri(apiBaseUrl),
                Timeout = TimeSpan.FromSeconds(15)
            };

            // API key header (set once)
            client.DefaultRequestHeaders.Remove("x-api-key");
            // The key is added once as a default header and sent with every request to the API,
            // including downloads from its own host.
            client.DefaultRequestHeaders.TryAddWithoutValidation(
                "x-api-key",
                CoreConstantsManager.GetValue("ApiKey")
            );

            return client;
        }

        /// <summary>
        /// Strips one leading slash, because a route starting with / resolves against the host root
        /// and drops the base path. Example: /families/1 becomes families/1, while //x becomes /x;
        /// null or whitespace gives an empty string, which resolves to the base address itself.
        /// </summary>
        private static string NormalizeRoute(string route)
        {
            // API Gateway resource path: NO leading slash
            if (string.IsNullOrWhiteSpace(route)) return "";
            return route.StartsWith("/") ? route.Substring(1) : route;
        }

        // Helper method that maps status codes to error messages
        private static string MapError(HttpStatusCode code, string payload, Func<string> fallback)
        {
            // The named codes get fixed messages regardless of the body, so the server's own text
            // reaches the user only for other codes; for example, a 422 goes to the default branch
            // and runs fallback, which is BuildError.
            switch (code)
            {
                case HttpStatusCode.BadRequest:
                    return "Invalid request data provided";
                case HttpStatusCode.Conflict:
                    return "Resource already exists";
                case HttpStatusCode.NotFound:
                    return "Resource not found";
                case HttpStatusCode.Unauthorized:
                    return "Authentication required";
                case HttpStatusCode.Forbidden:
                    return "Access denied";
                case HttpStatusCode.ServiceUnavailable:
                    return "BeldeRen services are temporarily unavailable. Please try again in a few minutes";
                case HttpStatusCode.InternalServerError:
                    return "There was a server error. Please try again later";
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.GatewayTimeout:
                    return "The request timed out. Please check your internet connection";
                default:
                    return fallback();
            }
        }

        public async Task<TResponse> GetAsync<TResponse>(
            string route,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            var relative = NormalizeRoute(route);

            // The using blocks dispose the request and the response after each call, which returns
            // the connection to the shared client's pool.
            using (var req = new HttpRequestMessage(HttpMethod.Get, relative))
            {
                // Caller headers are added per request on top of the default API key header;
                // because the TryAdd result is ignored, a header the request collection rejects,
                // such as a content header, is silently dropped.
                if (headers != null)
                    foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);

                // ResponseHeadersRead lets SendAsync return once the headers arrive, but the body
                // is still read in full before the status is checked, so the success path and the
                // error path both see the complete payload.
                using (var res = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
                {
                    var body = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!res.IsSuccessStatusCode)
                    {
                        var message = MapError(res.StatusCode, body, () => BuildError(res, body));
                        // The numeric status travels with the mapped message, so callers can
                        // branch on the code while showing the text.
                        throw new ApiClientException((int)res.StatusCode, message);
                    }

                    // An empty body deserializes to default(TResponse), for example null for a
                    // class type.
                    return JsonConvert.DeserializeObject<TResponse>(body);
                }
            }
        }

        /// <summary>
        /// Same flow as GetAsync, except that the body is sent as UTF-8 JSON and SendAsync buffers
        /// the full response before returning.
        /// </summary>
        public async Task<TResponse> PostAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            var relative = NormalizeRoute(route);

            using (var req = new HttpRequestMessage(HttpMethod.Post, relative))
            {
                // A null body serializes to the JSON literal null rather than producing an empty
                // request body.
                req.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                if (headers != null)
                    foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);

                using (var res = await _http.SendAsync(req, ct).ConfigureAwait(false))
                {
                    var payload = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!res.IsSuccessStatusCode)
                    {
                        var message = MapError(res.StatusCode, payload, () => BuildError(res, payload));
                        throw new ApiClientException((int)res.StatusCode, message);
                    }

                    return JsonConvert.DeserializeObject<TResponse>(payload);
                }
            }
        }

        // PATCH implementation
        public async Task<TResponse> PatchAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            var relative = NormalizeRoute(route);

            // The PATCH verb is built from its name; everything else matches PostAsync.
            using (var req = new HttpRequestMessage(new HttpMethod("PATCH"), relative))
            {
                req.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                if (headers != null)
                    foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);

                using (var res = await _http.SendAsync(req, ct).ConfigureAwait(false))
                {
                    var payload = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!res.IsSuccessStatusCode)
                    {
                        var message = MapError(res.StatusCode, payload, () => BuildError(res, payload));
                        throw new ApiClientException((int)res.StatusCode, message);
                    }

                    return JsonConvert.DeserializeObject<TResponse>(payload);
                }
            }
        }

        // PUT is not supported
        public Task<TResponse> PutAsync<TRequest, TResponse>(
            string route,
            TRequest body,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            // Throws synchronously instead of returning a faulted task, so the exception surfaces
            // at the call itself, before any await.
            throw new ApiClientException(405, "Method not implemented");
        }

        // DELETE is not supported
        public Task DeleteAsync(
            string route,
            IReadOnlyDictionary<string, string> headers = null,
            CancellationToken ct = default)
        {
            throw new ApiClientException(405, "Method not implemented");
        }

        /// <summary>
        /// Returns true only after the file has been fully written and moved into place. Every
        /// failure is caught and returned as false, including HTTP errors, cancellation, a length
        /// mismatch and file-system errors. A failure after the old target was deleted also leaves
        /// no file at targetPath.
        /// </summary>
        public async Task<bool> DownloadFileAsync(string url, string targetPath, CancellationToken ct = default)
        {
            try
            {
                // An absolute url is used as given; a relative one resolves against the base
                // address. The API key goes only to the API's own scheme, host and port.
                var uri = new Uri(_http.BaseAddress, url);
                // Compares only scheme, host and port, ignoring case. Example: a relative url, or
                // an absolute url on the API host, uses _http; an absolute url on any other host
                // uses _foreignHttp.
                var http = Uri.Compare(uri, _http.BaseAddress, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0 ? _http : _foreignHttp;
                using (var response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();

                    // A targetPath with no directory part makes this call throw, and the catch
                    // then returns false.
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

                    // Writing to a sibling .download file keeps a partial file from ever appearing
                    // at targetPath; FileMode.Create overwrites any temp file left over from an
                    // earlier attempt.
                    string tmp = targetPath + ".download";
                    using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (var output = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
                    {
                        await input.CopyToAsync(output, 81920, ct).ConfigureAwait(false);
                    }

                    // Basic integrity check: compare file length if Content-Length present
                    if (response.Content.Headers.ContentLength.HasValue)
                    {
                        // Measured after the output stream is closed, so the length includes every
                        // flushed byte. Example: a Content-Length of 1000 with 900 bytes written
                        // throws, and the method returns false.
                        var fileLen = new FileInfo(tmp).Length;
                        if (fileLen != response.Content.Headers.ContentLength.Value)
                            throw new IOException("Download truncated");
                    }

                    // File.Move throws when the destination exists, so any existing target is
                    // deleted first.
                    if (File.Exists(targetPath)) File.Delete(targetPath);
                    File.Move(tmp, targetPath);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Disposing an instance leaves both static clients open, so instances can be created and
        /// disposed freely while the clients live as long as the process.
        /// </summary>
        public void Dispose()
        {
            // intentional: don't dispose _http (shared). If needed, set a flag to allow dispose in specific app lifecycles.
        }

        /// <summary>
        /// Builds the fallback message from the status line and adds server text only when it looks
        /// readable. A JSON object's string message property is preferred; otherwise up to 200
        /// characters of a non-markup body are added. Markup bodies, detected by an html or xml
        /// media type or a leading &lt;, add nothing.
        /// </summary>
        private static string BuildError(HttpResponseMessage res, string body)
        {
            try
            {
                var ct = res.Content?.Headers?.ContentType?.MediaType ?? string.Empty;
                var looksHtml = ct.IndexOf("html", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                ct.IndexOf("xml", StringComparison.OrdinalIgnoreCase) >= 0;

                if (!looksHtml && !string.IsNullOrEmpty(body))
                {
                    var trimmed = body.TrimStart();
                    if (trimmed.StartsWith("<")) looksHtml = true;

                    if (!looksHtml)
                    {
                        if (trimmed.StartsWith("{") || trimmed.StartsWith("["))
                        {
                            // A top-level array parses to a JArray, so the cast yields null and
                            // the code falls through to the raw snippet.
                            var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(trimmed) as Newtonsoft.Json.Linq.JObject;
                            if (obj != null && obj.TryGetValue("message", out var token))
                            {
                                if (token is Newtonsoft.Json.Linq.JValue val && val.Type == Newtonsoft.Json.Linq.JTokenType.String)
                                {
                                    var msg = val.Value?.ToString();
                                    if (!string.IsNullOrWhiteSpace(msg))
                                        return $"HTTP {(int)res.StatusCode}: {res.ReasonPhrase}. {msg}";
                                }
                            }
                        }
                    }
                }

                if (looksHtml)
                    return $"HTTP {(int)res.StatusCode}: {res.ReasonPhrase}";

                // Example: a 500-character plain-text body contributes its first 200 characters;
                // an empty body leaves only a trailing period and space after the reason phrase.
                var snippet = body == null ? "" : body.Substring(0, Math.Min(body.Length, 200));
                return $"HTTP {(int)res.StatusCode}: {res.ReasonPhrase}. {snippet}";
            }
            catch
            {
                // Any parsing failure, such as malformed JSON after a leading brace, falls back to
                // the bare status line.
                return $"HTTP {(int)res.StatusCode}: {res.ReasonPhrase}";
            }
        }
    }
}
