using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

using Autodesk.Revit.UI;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Revit API-specific implementation of IFamiliesPanelService.
    /// Handles panel visibility through Revit's DockablePane API.
    /// </summary>
    public class FamiliesPanelService : IFamiliesPanelService
    {
        private readonly UIApplication _uiApplication;
        private readonly IBundleVersionService _versionService;

        /// <summary>
        /// Constructor with UIApplication and IBundleVersionService dependency for proper Revit DockablePane access and panel refresh.
        /// </summary>
        /// <param name="uiApplication">Revit UIApplication (application-scope).</param>
        /// <param name="versionService">Bundle version service for refreshing available bundles.</param>
        /// <exception cref="ArgumentNullException">If uiApplication or versionService is null.</exception>
        public FamiliesPanelService(UIApplication uiApplication, IBundleVersionService versionService)
        {
            _uiApplication = uiApplication ?? throw new ArgumentNullException(nameof(uiApplication));
            _versionService = versionService ?? throw new ArgumentNullException(nameof(versionService));
        }

        /// <summary>
        /// Toggles the visibility of the panel identified by the provided panel ID.
        /// Retrieves the DockablePane via its ID and toggles visibility.
        /// If panel not found, performs no action.
        /// </summary>
        /// <param name="panelId">The unique panel ID used by Revit DockablePane.</param>
        public void Toggle(Guid panelId)
        {
            // Revit identifies dockable panes by a DockablePaneId that wraps the registered Guid.
            var dockablePaneId = new DockablePaneId(panelId);
            DockablePane? dockablePane = _uiApplication.GetDockablePane(dockablePaneId);
            // An unknown or unregistered pane is treated as a no-op rather than an error.
            if (dockablePane == null)
            {
                return;
            }

            // The pane is shown or hidden based on its current state, so two calls in a row
            // restore the original visibility.
            if (dockablePane.IsShown())
            {
                dockablePane.Hide();
            }
            else
            {
                dockablePane.Show();
            }
        }

        /// <summary>
        /// Refreshes the available bundles by delegating to the bundle version service.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        public async Task RefreshBundlesAsync(CancellationToken ct = default)
        {
            // ConfigureAwait(false) means code after the await does not resume on the Revit UI
            // context, so no Revit API calls should be added after this line.
            await _versionService.RefreshAvailableBundlesAsync(ct).ConfigureAwait(false);
        }
    }
}
