/*
 * Template data models: a list entry with a key, an integer version and an active flag, and the
 * wrapper for that list. There is also a detail response that carries a presigned download URL,
 * plus result holders for downloading a template and creating a document from it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BeldeRen.LandaZo.Revit.Addin.Core.Models
{
#pragma warning disable CS8618 // Non-nullable property must contain a value
    public class Template
    {
        /// <summary>
        /// Unambiguous identity and search key for a template.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Template revision number.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Indicates whether the template is currently usable.
        /// </summary>
        public bool Active { get; set; }
    }

    public class TemplateResponse
    {
        public List<Template> Templates { get; set; }
    }

#pragma warning restore CS8618

    public class TemplateDetailResponse
    {
        /// <summary>
        /// JsonProperty binds the camelCase JSON fields, so renaming a property does not change the
        /// name it has on the wire.
        /// </summary>
        [JsonProperty("templateKey")]
        public string TemplateKey { get; set; }

        [JsonProperty("presignedUrl")]
        public string PresignedUrl { get; set; }

        [JsonProperty("expiresInSeconds")]
        public int ExpiresInSeconds { get; set; }

        /// <summary>
        /// Unlike Template.Version, this version arrives as a string.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("updatedAtUtc")]
        public DateTime UpdatedAtUtc { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
    }

    public class TemplateDownloadResult
    {
        public string TemplateFilePath { get; set; }
        public string TemplateKey { get; set; }
    }

    public class TemplateCreationResult
    {
        /// <summary>
        /// Success and DocumentOpened are separate flags, so a result can report success without an
        /// opened document.
        /// </summary>
        public bool Success { get; set; }
        public bool DocumentOpened { get; set; }
        public string FilePath { get; set; }
        public string Message { get; set; }
    }
}
