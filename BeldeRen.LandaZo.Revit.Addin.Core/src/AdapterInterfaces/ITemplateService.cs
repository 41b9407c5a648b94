using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface ITemplateService
    {
        Task<IEnumerable<Template>> GetAvailableTemplatesAsync(
            string language,
            string unitSystem,
            CancellationToken ct = default);

        Task<TemplateDetailResponse> GetTemplateDetailsAsync(
            string templateKey,
            CancellationToken ct = default);

        /// <summary>
        /// Downloads the template and prepares it for use.
        /// </summary>
        /// <returns>
        /// The path of the prepared template file.
        /// </returns>
        Task<string> DownloadAndPrepareTemplateAsync(string templateKey, int revitVersion = 0, CancellationToken ct = default);

        bool ValidateTemplate(Template template);
    }
}
