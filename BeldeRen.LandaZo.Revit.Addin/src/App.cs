/*
 * Runs the add-in's Revit lifecycle. OnStartup builds the shared service objects, sets the UI
 * culture from the saved user profile, builds the ribbon and subscribes to two events. When Revit
 * finishes initializing, the families dockable pane is registered and the user is validated. The
 * outcome, kept in static fields, enables or disables the ribbon buttons and shows or hides the
 * pane. A completed registration later arrives through OnUserRegistrationCompleted, which
 * reapplies the culture, refreshes tooltips and the pane, and re-enables the buttons. All state is
 * static, so every member works on the one set of services and buttons created at startup.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Commands;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using BeldeRen.LandaZo.Revit.Addin.Helpers;

namespace BeldeRen.LandaZo.Revit.Addin
{
	class App : IExternalApplication
	{
		#region Fields

		private static IUserAuthenticationService _userAuthenticationService;
		private static IFamilyDownloadService _familyDownloadService;
		private static IFamilyPlacementService _familyPlacementService;
		private static IEventLogService _eventLogService;
		private static IAddinInfoService _addinInfoService;
		private static IAddinService _addinService;
		/// <summary>
		/// Set by startup validation or by OnUserRegistrationCompleted and false until then, so
		/// once UpdateButtonStates runs every button except Get Started stays disabled.
		/// </summary>
		private static bool _isUserRegistered;
		private static PushButton _getStartedButton;
		private static PushButton _aboutUsButton;
		private static PushButton _templateSelectionButton;
		private static PushButton _belderenFamiliesButton;
		private static PushButton _bomReportButton;
		private static PushButton _contactUsButton;
		internal static Version AssemblyVersion = typeof(App).Assembly.GetName().Version;
		internal static string AddinVersion = $"{AssemblyVersion.Major}.{AssemblyVersion.Minor}.{AssemblyVersion.Build}";
		public static readonly string AddinId = "FACA239B-DC6E-4237-AC5A-C5A2BD9555E8";
		public static readonly string AddinPublicName = "BeldeRen Ducts";
		public static readonly string AddinTooltipText = "BeldeRen";
		public static readonly string AddinPanelName = "BeldeRen";
		public static readonly string RibbonPublicName = "BeldeRen";
		private static UIControlledApplication _uiApplication;
		private static FamiliesPanelProvider _familiesPanelProvider;
		/// <summary>
		/// Evaluates to "OpenFamiliesPanelCommand.cs"; it serves both as the internal name of the
		/// families button and as the title of the startup error dialog.
		/// </summary>
		public static string AddinInternalName = $"{nameof(OpenFamiliesPanelCommand)}.cs";
		/// <summary>
		/// A new GUID is generated each time the add-in loads, so the pane id differs between Revit
		/// sessions; within a session every lookup rebuilds DockablePaneId from this same value.
		/// </summary>
		public static readonly Guid FamiliesPanelId = Guid.NewGuid();
		public static readonly string FamiliesPanelTitle = "Belderen Families";
		public static string AssemblyPath = typeof(App).Assembly.Location;
		/// <summary>
		/// Becomes true only in the finally block of ValidateUserOnStartupAsync; until then
		/// OnViewActivatedHidePanel does nothing.
		/// </summary>
		private static bool _userValidationCompleted = false;

		#endregion

		#region External Application Methods

		public Result OnStartup(UIControlledApplication application)
		{
			try
			{
				_uiApplication = application;
				_userAuthenticationService = new UserAuthenticationService();
				// RevitContext.Init and the service graph come first because the ribbon and event
				// handlers below rely on these static services.
				RevitContext.Init();
				IBundleVersionService bundleVersionService = new BundleVersionService();
				_familyDownloadService = new FamilyDownloadService(new BundleDownloadService(), bundleVersionService);
				_addinService = new RevitAddinService();
				_addinInfoService = new AddinInfoService();
				_eventLogService = new EventLogService(new ApiClient(), _addinInfoService);
				_familyPlacementService = new FamilyPlacementService(_eventLogService, _addinService);

				// The culture is set before CreateRibbon so that button captions and tooltips are
				// read in the profile's language.
				InitializeLocalization();
				CreateRibbon();

				// Pane registration and user validation wait for ApplicationInitialized, and view
				// activation is watched so the pane can be hidden once validation has finished.
				application.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;
				application.ViewActivated += OnViewActivatedHidePanel;

				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				// Any exception, including the one SetRibbonPanel throws when the tab cannot be
				// found, is shown with its full text and makes the add-in report a failed startup.
				TaskDialog.Show(AddinInternalName, ex.ToString());
				return Result.Failed;
			}
		}

		/// <summary>
		/// Icons come from an Images folder beside the add-in assembly, 32 px for LargeImage and 16
		/// px for Image. Buttons appear in AddItem order, not in the order their data is built: Get
		/// Started, About Us, Template Selection, Families, BOM Report, Contact Us. Only Families
		/// starts disabled; the rest stay enabled until validation runs UpdateButtonStates.
		/// </summary>
		public void CreateRibbon()
		{
			var iconPath = Path.Combine(Directory.GetParent(AssemblyPath).FullName, "Images");

			RibbonCreation.CreateRibbonTab(_uiApplication, RibbonPublicName);
			var ribbonPanel = RibbonCreation.SetRibbonPanel(AddinPanelName, RibbonPublicName, _uiApplication);

			var getStartedButtonData = new PushButtonData("GetStartedCommand", LocalizationHelper.GetLocalizedString("GetStarted_Button"), AssemblyPath, typeof(GetStartedCommand).FullName)
			{
				LargeImage = LoadImage(Path.Combine(iconPath, "GetStarted-32.ico")),
				Image = LoadImage(Path.Combine(iconPath, "GetStarted-16.ico")),
				ToolTip = LocalizationHelper.GetLocalizedString("GetStarted_Button_Tooltip")
			};

			var contactUsButtonData = new PushButtonData("ContactUsCommand", LocalizationHelper.GetLocalizedString("ContactUs_Button"), AssemblyPath, typeof(ContactUsCommand).FullName)
			{
				LargeImage = LoadImage(Path.Combine(iconPath, "ContactUs-32.ico")),
				Image = LoadImage(Path.Combine(iconPath, "ContactUs-16.ico")),
				ToolTip = LocalizationHelper.GetLocalizedString("ContactUs_Button_Tooltip")
			};

			var templateSelectionButtonData = new PushButtonData("OpenTemplateSelectionCommand", LocalizationHelper.GetLocalizedString("TemplateSelection_Button"), AssemblyPath, typeof(OpenTemplateSelectionCommand).FullName)
			{
				LargeImage = LoadImage(Path.Combine(iconPath, "TemplateSelection-32.ico")),
				Image = LoadImage(Path.Combine(iconPath, "TemplateSelection-16.ico")),
				ToolTip = LocalizationHelper.GetLocalizedString("TemplateSelection_Button_Tooltip")
			};

			var belderenFamilyManagerButtonData = new PushButtonData(AddinInternalName, LocalizationHelper.GetLocalizedString("FamiliesPanel_Button"), AssemblyPath, typeof(OpenFamiliesPanelCommand).FullName)
			{
				LargeImage = LoadImage(Path.Combine(iconPath, "BelderenFamilies-32.ico")),
				Image = LoadImage(Path.Combine(iconPath, "BelderenFamilies-16.ico")),
				ToolTip = LocalizationHelper.GetLocalizedString("FamiliesPanel_Button_Tooltip")
			};

			var bomReportButtonData = new PushButtonData("OpenBomReportCommand", LocalizationHelper.GetLocalizedString("BomReport_Button"), AssemblyPath, typeof(OpenBomReportCommand).FullName)
			{
				LargeImage = LoadImage(Path.Combine(iconPath, "BomReport-32.ico")),
				Image = LoadImage(Path.Combine(iconPath, "BomReport-16.ico")),
				ToolTip = LocalizationHelper.GetLocalizedString("BomReport_Button_Tooltip")
			};

			var aboutUsButtonData = new PushButtonData("AboutUsCommand", LocalizationHelper.GetLocalizedString("AboutUs_Button"), AssemblyPath, typeof(AboutUsCommand).FullName)
			{
				LargeImage = LoadImage(Path.Combine(iconPath, "AboutUs-32.ico")),
				Image = LoadImage(Path.Combine(iconPath, "AboutUs-16.ico")),
				ToolTip = LocalizationHelper.GetLocalizedString("AboutUs_Button_Tooltip")
			};

			// Store button references for future updates
			_getStartedButton = ribbonPanel.AddItem(getStartedButtonData) as PushButton;
			// The as casts leave a field null if AddItem returns a different item type, which is
			// why later methods null-check each button.
			_aboutUsButton = ribbonPanel.AddItem(aboutUsButtonData) as PushButton;
			_templateSelectionButton = ribbonPanel.AddItem(templateSelectionButtonData) as PushButton;
			_belderenFamiliesButton = ribbonPanel.AddItem(belderenFamilyManagerButtonData) as PushButton;
			_bomReportButton = ribbonPanel.AddItem(bomReportButtonData) as PushButton;
			_contactUsButton = ribbonPanel.AddItem(contactUsButtonData) as PushButton;

			// Initially disable BeldeRen Families button
			if (_belderenFamiliesButton != null)
				_belderenFamiliesButton.Enabled = false;
		}

		/// <summary>
		/// Reports success even if detaching the handlers throws.
		/// </summary>
		public Result OnShutdown(UIControlledApplication a)
		{
			try
			{
				if (_uiApplication != null)
				{
					_uiApplication.ControlledApplication.ApplicationInitialized -= OnApplicationInitialized;
					_uiApplication.ViewActivated -= OnViewActivatedHidePanel;
				}

				return Result.Succeeded;
			}
			catch (Exception)
			{
				return Result.Succeeded;
			}
		}

		/// <summary>
		/// Because this is async void, Revit's event call returns at the first await, and every
		/// exception is swallowed here. The pane is registered before validation so that the Show
		/// or Hide in the validation's finally block can find it.
		/// </summary>
		private static async void OnApplicationInitialized(object sender, ApplicationInitializedEventArgs e)
		{
			try
			{
				RegisterFamiliesPanel();
				await ValidateUserOnStartupAsync();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Until validation completes, the handler stays subscribed and each activation is a no-op.
		/// The first activation after completion hides the pane for unregistered users and then
		/// detaches, and any error also detaches it.
		/// </summary>
		private static void OnViewActivatedHidePanel(object sender, ViewActivatedEventArgs e)
		{
			try
			{
				if (_userValidationCompleted)
				{
					if (!_isUserRegistered)
					{
						HideFamiliesPanel();
					}

					// Unsubscribe after first activation
					_uiApplication.ViewActivated -= OnViewActivatedHidePanel;
				}
			}
			catch (Exception)
			{
				// Ignore panel hiding errors
				_uiApplication.ViewActivated -= OnViewActivatedHidePanel;
			}
		}

		#endregion

		#region Panel Management Methods

		/// <summary>
		/// Falls back to "English" when no profile is stored, when its Language is empty, or when
		/// loading throws.
		/// </summary>
		private static void InitializeLocalization()
		{
			try
			{
				var profileStore = new UserProfileStore();
				var profile = profileStore.TryLoad();

				if (!string.IsNullOrEmpty(profile?.Language))
				{
					LocalizationHelper.SetCultureFromUserProfile(profile);
				}
				else
				{
					LocalizationHelper.SetCulture("English");
				}
			}
			catch (Exception)
			{
				LocalizationHelper.SetCulture("English");
			}
		}

		/// <summary>
		/// As an async void method, it sets the flag and updates culture and tooltips
		/// synchronously, then returns to its caller at the await. The pane is therefore shown and
		/// the buttons enabled only after the refresh completes. If _familiesPanelProvider is null,
		/// the refresh is skipped and showing proceeds at once.
		/// </summary>
		public static async void OnUserRegistrationCompleted()
		{
			_isUserRegistered = true;

			// Update language based on user profile
			UpdateLocalizationFromUserProfile();

			// Update UI elements with new language
			UpdateUIElementsWithNewLanguage();

			// Refresh panel content with updated language and data
			if (_familiesPanelProvider != null)
			{
				await _familiesPanelProvider.RefreshContentAsync();
			}
			ShowFamiliesPanel();
			UpdateButtonStates();
		}

		/// <summary>
		/// Applies the same fallback rules as InitializeLocalization; the profile is loaded again
		/// so that one saved during registration takes effect.
		/// </summary>
		private static void UpdateLocalizationFromUserProfile()
		{
			try
			{
				var profileStore = new UserProfileStore();
				var profile = profileStore.TryLoad();

				if (profile != null && !string.IsNullOrEmpty(profile.Language))
				{
					LocalizationHelper.SetCultureFromUserProfile(profile);
				}
				else
				{
					LocalizationHelper.SetCulture("English");
				}
			}
			catch (Exception)
			{
				LocalizationHelper.SetCulture("English");
			}
		}

		/// <summary>
		/// Only tooltips are reassigned, so button captions keep the text set in CreateRibbon. The
		/// first exception stops the remaining updates silently.
		/// </summary>
		private static void UpdateUIElementsWithNewLanguage()
		{
			try
			{
				// Update ribbon button tooltips with new language
				if (_getStartedButton != null)
				{
					_getStartedButton.ToolTip = LocalizationHelper.GetLocalizedString("GetStarted_Button_Tooltip");
				}

				if (_aboutUsButton != null)
				{
					_aboutUsButton.ToolTip = LocalizationHelper.GetLocalizedString("AboutUs_Button_Tooltip");
				}

				if (_templateSelectionButton != null)
				{
					_templateSelectionButton.ToolTip = LocalizationHelper.GetLocalizedString("TemplateSelection_Button_Tooltip");
				}

				if (_belderenFamiliesButton != null)
				{
					_belderenFamiliesButton.ToolTip = LocalizationHelper.GetLocalizedString("FamiliesPanel_Button_Tooltip");
				}

				if (_bomReportButton != null)
				{
					_bomReportButton.ToolTip = LocalizationHelper.GetLocalizedString("BomReport_Button_Tooltip");
				}

				if (_contactUsButton != null)
				{
					_contactUsButton.ToolTip = LocalizationHelper.GetLocalizedString("ContactUs_Button_Tooltip");
				}
			}
			catch (Exception)
			{
				// Ignore UI update errors
			}
		}

		/// <summary>
		/// Called after startup validation and after registration; this is where the Families
		/// button's initial disabled state is replaced.
		/// </summary>
		private static void UpdateButtonStates()
		{
			// Get Started should always be enabled
			if (_getStartedButton != null)
			{
				_getStartedButton.Enabled = true;
			}

			// Other buttons depend on registration status
			if (_aboutUsButton != null)
			{
				_aboutUsButton.Enabled = _isUserRegistered;
			}

			if (_templateSelectionButton != null)
			{
				_templateSelectionButton.Enabled = _isUserRegistered;
			}

			if (_belderenFamiliesButton != null)
			{
				_belderenFamiliesButton.Enabled = _isUserRegistered;
			}

			if (_bomReportButton != null)
			{
				_bomReportButton.Enabled = _isUserRegistered;
			}

			if (_contactUsButton != null)
			{
				_contactUsButton.Enabled = _isUserRegistered;
			}
		}

		private static void RegisterFamiliesPanel()
		{
			try
			{
				var paneId = new DockablePaneId(FamiliesPanelId);
				var panelTitle = FamiliesPanelTitle;

				// Register pane only - never show it here
				RegisterDockablePaneIfNotExists(paneId, panelTitle);
			}
			catch (Exception)
			{
				// Ignore registration errors
			}
		}

		/// <summary>
		/// Whether the pane exists is tested by letting GetDockablePane throw. Only in that case is
		/// a provider created and registered, so _familiesPanelProvider stays null if the id
		/// already resolves.
		/// </summary>
		private static void RegisterDockablePaneIfNotExists(DockablePaneId paneId, string title)
		{
			try
			{
				_uiApplication.GetDockablePane(paneId);
			}
			catch
			{
				// Create provider and panel instance
				_familiesPanelProvider = new FamiliesPanelProvider(
					_userAuthenticationService,
					_familyDownloadService,
					_familyPlacementService,
					_addinService);

				// Register the dockable pane with the provider
				_uiApplication.RegisterDockablePane(paneId, title, _familiesPanelProvider);
			}
		}

		private static void ShowFamiliesPanel()
		{
			try
			{
				// _uiApplication is null only before OnStartup has run.
				if (_uiApplication == null) return;

				var paneId = new DockablePaneId(FamiliesPanelId);
				var pane = _uiApplication.GetDockablePane(paneId);
				pane?.Show();
			}
			catch (Exception)
			{
				// Ignore panel display errors
			}
		}

		private static void HideFamiliesPanel()
		{
			try
			{
				if (_uiApplication == null) return;

				var paneId = new DockablePaneId(FamiliesPanelId);
				var pane = _uiApplication.GetDockablePane(paneId);
				// Hides the pane only when it exists and is shown; as in ShowFamiliesPanel, all
				// errors are ignored.
				if (pane != null && pane.IsShown())
				{
					pane.Hide();
				}
			}
			catch (Exception)
			{
				// Ignore panel hiding errors
			}
		}

		private static async Task ValidateUserOnStartupAsync()
		{
			try
			{
				// The await returns to Revit's UI thread, so the finally block may touch ribbon
				// buttons and panes.
				var validationResult = await _userAuthenticationService.ValidateUserOnStartupAsync();
				// A null result counts as not registered.
				_isUserRegistered = validationResult?.IsValid ?? false;
			}
			catch
			{
				// In case of any error, assume user is not registered
				_isUserRegistered = false;
			}
			finally
			{
				// Set before the button and pane updates so that OnViewActivatedHidePanel can act
				// on the next view activation.
				_userValidationCompleted = true;

				UpdateButtonStates();

				if (_isUserRegistered)
				{
					// Automatically show panel if user is already registered
					ShowFamiliesPanel();
				}
				else
				{
					// Keep panel hidden until user completes registration
					HideFamiliesPanel();
				}
			}
		}

		/// <summary>
		/// The path must be absolute because of UriKind.Absolute; CreateRibbon builds it from the
		/// assembly's full location.
		/// </summary>
		private static BitmapImage LoadImage(string uri)
		{
			var image = new BitmapImage();
			image.BeginInit();
			image.UriSource = new Uri(uri, UriKind.Absolute);
			image.EndInit();
			return image;
		}

		/// <summary>
		/// Returns the event log service built in OnStartup; it is null before startup.
		/// </summary>
		public static IEventLogService GetEventLogService()
		{
			return _eventLogService;
		}
		#endregion
	}
}
