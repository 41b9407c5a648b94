/*
 * Checks the add-in's startup pieces against the host's Revit session. The sample view model reads
 * the active view, RevitContext reports API mode only inside Session.Invoke, the ribbon helpers
 * create a tab and panel once and then reuse them, and localized strings follow the culture set
 * from a language name. Calls that touch Revit objects run through Session.Invoke.
 */
using System.Globalization;
using System.Linq;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using BeldeRen.LandaZo.Revit.Addin.Helpers;
using Xunit;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    [Collection("host")]
    public class StartTests
    {
        private readonly AddinHost _host;

        public StartTests(AddinHost host) => _host = host;

        /// <summary>
        /// IoC's constructor registers the WPF MainWindow, which Mono cannot load: the view model
        /// it resolves is built here from the same service.
        /// </summary>
        [Fact]
        public void SampleViewModelNamesTheActiveView()
        {
            // TestFiles writes a fresh project, which is opened as the active document. The view
            // name is read inside Invoke because it queries Revit.
            _host.Session.OpenActiveDocument(TestFiles.Project(_host, "sample"));
            var viewModel = new SampleWindowViewModel(new SampleService(_host.Session.CommandData));
            Assert.Equal("Level 1", _host.Session.Invoke(() => viewModel.CurrentViewName));
        }

        [Fact]
        public void StartupBindsTheRevitContextToTheSession()
        {
            // IsRevitInApiMode is true only inside Invoke, while the year and version number read
            // outside it still report 2024.
            Assert.True(_host.Session.Invoke(() => RevitContext.IsRevitInApiMode));
            Assert.False(RevitContext.IsRevitInApiMode);
            Assert.Equal(2024, RevitHelper.RevitYear);
            Assert.Equal("2024", RevitContext.Application.VersionNumber);
        }

        /// <summary>App's own CreateRibbon loads its icons with WPF, so the ribbon helper is run as it calls it.</summary>
        [Fact]
        public void RibbonTabAndPanelAreCreatedOnceAndReused()
        {
            var application = _host.Session.UIControlledApplication;
            var panel = _host.Session.Invoke(() =>
            {
                // The second CreateRibbonTab call leaves only one tab with this id, and a repeated
                // SetRibbonPanel returns the same panel. A panel on a missing tab throws
                // ApplicationException.
                RibbonCreation.CreateRibbonTab(application, "Tests");
                RibbonCreation.CreateRibbonTab(application, "Tests");
                return RibbonCreation.SetRibbonPanel("Panel", "Tests", application);
            });
            Assert.Single(Autodesk.Windows.ComponentManager.Ribbon.Tabs.Where(t => t.Id == "Tests"));
            Assert.Same(panel, _host.Session.Invoke(() => RibbonCreation.SetRibbonPanel("Panel", "Tests", application)));
            Assert.Throws<System.ApplicationException>(() => _host.Session.Invoke(() => RibbonCreation.SetRibbonPanel("Panel", "Missing", application)));
        }

        [Fact]
        public void RibbonStringsFollowTheProfileLanguage()
        {
            // SetCulture changes the current cultures for the whole thread, so both are restored
            // in finally.
            var saved = CultureInfo.CurrentUICulture;
            try
            {
                LocalizationHelper.SetCulture("German");
                Assert.Equal("Erste Schritte", LocalizationHelper.GetLocalizedString("GetStarted_Button"));
                // An unknown language falls back to the English text, and an unknown key comes
                // back unchanged.
                LocalizationHelper.SetCulture("Klingon");
                Assert.Equal("Get Started", LocalizationHelper.GetLocalizedString("GetStarted_Button"));
                Assert.Equal("No_Such_Key", LocalizationHelper.GetLocalizedString("No_Such_Key"));
            }
            finally
            {
                CultureInfo.CurrentUICulture = saved;
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
