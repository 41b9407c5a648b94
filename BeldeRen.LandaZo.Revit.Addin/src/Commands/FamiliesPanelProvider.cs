/*
 * Supplies the content of the families dockable pane. It holds the services passed in at
 * registration and, when Revit asks for the pane, builds the FamiliesPanel from them plus a new
 * TypesService.
 */
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using System.Threading.Tasks;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using Autodesk.Revit.UI.Events;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	public class FamiliesPanelProvider : IDockablePaneProvider
	{
		private readonly IUserAuthenticationService _authService;
		private FamiliesPanel _familiesPanel;
		private IFamilyDownloadService _familyDownloadService;
		private IFamilyPlacementService _familyPlacementService;
		private readonly IAddinService _addinService;

		public FamiliesPanelProvider(
			IUserAuthenticationService authService,
			IFamilyDownloadService familyDownloadService,
			IFamilyPlacementService familyPlacementService,
			IAddinService addinService)
		{
			_authService = authService;
			_familyDownloadService = familyDownloadService;
			_familyPlacementService = familyPlacementService;
			_addinService = addinService;
		}

		/// <summary>
		/// Revit calls this when it creates the pane; the panel starts tabbed behind the Project
		/// Browser.
		/// </summary>
		public void SetupDockablePane(DockablePaneProviderData data)
		{
			ITypesService typesService = new TypesService();
			_familiesPanel = new FamiliesPanel(_authService, _familyDownloadService, _familyPlacementService, _addinService, typesService);
			data.FrameworkElement = _familiesPanel;
			data.InitialState = new DockablePaneState
			{
				DockPosition = DockPosition.Tabbed,
				TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.ProjectBrowser
			};
		}

		/// <summary>
		/// Does nothing until SetupDockablePane has built the panel.
		/// </summary>
		public async Task RefreshContentAsync()
		{
			if (_familiesPanel != null)
			{
				await _familiesPanel.RefreshContent();
			}
		}
	}
}
