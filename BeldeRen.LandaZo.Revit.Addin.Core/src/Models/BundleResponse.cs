/*
 * Describes one bundle download read from JSON: a presigned URL valid for ExpiresInSeconds, the
 * size in bytes, a SHA-256 string, a version and two UTC timestamps.
 */
using Newtonsoft.Json;
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
    public class BundleResponse
    {
        [JsonProperty("bundleKey")]
        public string BundleKey { get; set; }

        [JsonProperty("presignedUrl")]
        public string PresignedUrl { get; set; }

        [JsonProperty("expiresInSeconds")]
        public int ExpiresInSeconds { get; set; }

        [JsonProperty("sizeBytes")]
        public long SizeBytes { get; set; }

        [JsonProperty("sha256")]
        public string Sha256 { get; set; }

        /// <summary>
        /// Version is text here, while BundleInfo.Version is an int.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("updatedAtUtc")]
        public DateTime UpdatedAtUtc { get; set; }

        [JsonProperty("downloadedAtUtc")]
        public DateTime DownloadedAtUtc { get; set; }
    }
}
