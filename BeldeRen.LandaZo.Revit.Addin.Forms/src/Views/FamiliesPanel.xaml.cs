/*
 * User control that builds its own FamiliesPanelViewModel once the user's profile has loaded and
 * validated. The constructor stores the injected services and, when the auth, download and
 * placement services are all present, starts InitializeAsync without waiting for it.
 * RefreshContent runs the same load again later. InitializeAsync sets DataContext to a new view
 * model, with this control as its Host, or clears DataContext when there is no profile or a call
 * throws. The checkbox and filter handlers do nothing to the view model until one is bound.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.Views
{
    /// <summary>
    /// Interaction logic for FamiliesPanel.xaml
    /// </summary>
    public partial class FamiliesPanel : UserControl
    {
        private readonly IUserAuthenticationService _authService;
        private readonly IFamilyDownloadService _familyDownloadService;
        private readonly IFamilyPlacementService _familyPlacementService;
        private readonly IAddinService _addinService;
        /// <summary>
        /// Optional; it stays null when the constructor's default is used and is passed on
        /// unchanged.
        /// </summary>
        private readonly ITypesService _typesService;

        // Constructor integrado con DI
        public FamiliesPanel(
            IUserAuthenticationService authService,
            IFamilyDownloadService familyDownloadService,
            IFamilyPlacementService familyPlacementService,
            IAddinService addinService,
            ITypesService typesService = null)
        {
            InitializeComponent();

            _authService = authService;
            _familyDownloadService = familyDownloadService;
            _familyPlacementService = familyPlacementService;
            _addinService = addinService;
            _typesService = typesService;

            // Siempre inicializar si hay servicios inyectados
            if (authService != null && familyDownloadService != null && familyPlacementService != null)
            {
                // The task is discarded, so the constructor returns before loading finishes;
                // InitializeAsync catches its own exceptions, so none go unobserved.
                _ = InitializeAsync(authService, familyDownloadService, familyPlacementService, typesService, addinService);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            HandleCheckBoxChange(sender, true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            HandleCheckBoxChange(sender, false);
        }

        /// <summary>
        /// Sends the category name stored in the checkbox's Tag along with its new state. It does
        /// nothing when no FamiliesPanelViewModel is bound yet or when the Tag is not a string.
        /// </summary>
        private void HandleCheckBoxChange(object sender, bool isChecked)
        {
            if (DataContext is FamiliesPanelViewModel vm &&
                sender is CheckBox checkBox &&
                checkBox.Tag is string category)
            {
                vm.ApplyCategorySelectionChange(new Tuple<string, bool>(category, isChecked));
            }
        }

        // New popup handlers
        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            // Check if downloading first
            if (DataContext is FamiliesPanelViewModel viewModel && viewModel.IsDownloading)
            {
                return; // Don't allow opening during download
            }

            // This toggles the popup, so a second click on the filter button closes it.
            CategoryPopup.IsOpen = !CategoryPopup.IsOpen;
        }

        private void FilterOk_Click(object sender, RoutedEventArgs e)
        {
            // Filters are applied only on OK; the popup closes even when no view model is bound.
            if (DataContext is FamiliesPanelViewModel vm)
                vm.ApplyFilters();

            CategoryPopup.IsOpen = false;
        }

        private void FilterClose_Click(object sender, RoutedEventArgs e)
        {
            CategoryPopup.IsOpen = false;
        }


        // Método para refrescar el contenido después de descargas
        public async Task RefreshContent()
        {
            if (_authService != null || _familyDownloadService != null || _familyPlacementService != null)
            {
                // Each refresh builds a new view model and replaces the current DataContext with
                // it, or clears DataContext when no profile loads.
                await InitializeAsync(_authService, _familyDownloadService, _familyPlacementService, _typesService, _addinService);
            }
        }

        private async Task InitializeAsync(
            IUserAuthenticationService authService,
            IFamilyDownloadService familyDownloadService,
            IFamilyPlacementService familyPlacementService,
            ITypesService typesService,
            IAddinService addinService)
        {
            try
            {
                var userProfile = await authService.LoadAndValidateUserProfileAsync();

                // A null profile leaves the panel with no DataContext instead of a view model.
                if (userProfile != null)
                {
                    // Invoke runs the block synchronously on the thread that owns this control,
                    // whatever thread the await resumed on, because DataContext must be set there.
                    Dispatcher.Invoke(() =>
                    {
                        // 1) Pasa authService, addinService y los servicios de descarga/colocación
                        var viewModel = new FamiliesPanelViewModel(
                            userProfile,
                            authService,
                            addinService,
                            familyDownloadService,
                            familyPlacementService,
                            typesService
                        );

                        // 2) Asígnale la referencia de “Host” (solo 1 asignación)
                        viewModel.Host = this;

                        // 3) Finalmente, establece el DataContext
                        this.DataContext = viewModel;
                    });
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        this.DataContext = null;
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves an empty panel and is shown to the user.
                Dispatcher.Invoke(() =>
                {
                    // DataContext is cleared before the blocking dialog appears, so the panel is
                    // already empty behind it.
                    this.DataContext = null;
                    MessageBox.Show($"Error loading the families panel: {ex.Message}", "Error",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
        }
    }
}
