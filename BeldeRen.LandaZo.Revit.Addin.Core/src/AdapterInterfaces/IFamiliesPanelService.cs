using System;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// Toggles the families panel and refreshes the family bundles.
    /// </summary>
    public interface IFamiliesPanelService
    {
        /// <summary>
        /// panelId identifies the dockable panel to show or hide.
        /// </summary>
        void Toggle(Guid panelId);
        Task RefreshBundlesAsync(CancellationToken ct = default);
    }
}
