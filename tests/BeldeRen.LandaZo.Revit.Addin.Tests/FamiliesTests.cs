using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Commands;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Helpers;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using Xunit;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    /// <summary>
    /// The services the Families panel drives, built as App builds them; the panel's view model
    /// needs WPF's collection view.
    /// </summary>
    [Collection("host")]
    public class FamiliesTests
    {
        /// <summary>
        /// Spellings are used as the API keys them. A selection maps to a folder key, e.g. Imperial
        /// gives imperial_english_quick_connect_galvanized_22ga, while Metric, with no gauge, has
        /// no gauge segment.
        /// </summary>
        private static readonly ComboSelection Metric = new ComboSelection("quick_connect", "galvanised", null, "Metric", "English");
        private static readonly ComboSelection Stainless = new ComboSelection("quick_connect", "stainless", null, "Metric", "English");
        private static readonly ComboSelection Imperial = new ComboSelection("quick_connect", "galvanized", "22ga", "Imperial", "English");
        private readonly AddinHost _host;

        public FamiliesTests(AddinHost host) => _host = host;

        /// <summary>
        /// Services are built on the session's thread, as App builds them.
        /// </summary>
        private FamilyDownloadService NewDownloadService(IBundleDownloadService downloads = null) =>
            _host.Session.Invoke(() => new FamilyDownloadService(downloads ?? new BundleDownloadService(), new BundleVersionService()));

        private static T Wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(TimeSpan.FromSeconds(60)), "timed out");
            return task.Result;
        }

        [Fact]
        public void MetricAndImperialBundlesAreDownloadedAndListed()
        {
            var service = NewDownloadService();
            foreach (var (selection, key) in new[] { (Metric, "metric_english_quick_connect_galvanised"), (Imperial, "imperial_english_quick_connect_galvanized_22ga") })
            {
                var items = Wait(service.ScanAvailableFamilies(selection));

                // Match splits items into families and duct types; the null from the other branch
                // is filtered out.
                var families = items.Select(i => i.Match(f => f, s => null)).Where(f => f != null).ToList();
                var ductTypes = items.Select(i => i.Match(f => null, s => s)).Where(s => s != null).ToList();
                Assert.Equal(new[] { "Duct Accessories", "Duct Fittings", "Duct Fittings" }, families.Select(f => f.Category).OrderBy(c => c));
                Assert.All(families, f => Assert.True(File.Exists(f.ImageSourcePath)));
                Assert.Equal(new[] { "Ducts", "Flex Ducts" }, ductTypes.Select(s => s.Category).OrderBy(c => c));
                Assert.All(ductTypes, s => Assert.EndsWith("2024.rvt", s.ExternalFileLocation));
                Assert.True(service.AreFamiliesLoaded(selection));
                // The cache hands back the same list instance the scan returned.
                Assert.Same(items, service.GetCachedFamilies(selection));
                Assert.Equal(key, Path.GetFileName(service.GetFamilyFolderPath(selection)));
            }
        }

        [Fact]
        public void BundleOnDiskIsListedAfterARestartWithoutTheApi()
        {
            Wait(NewDownloadService().ScanAvailableFamilies(Metric));
            // A new service finds the bundle on disk but has no cached list until it scans.
            var restarted = NewDownloadService();
            Assert.True(restarted.AreFamiliesLoaded(Metric));
            Assert.Null(restarted.GetCachedFamilies(Metric));

            // With the API stopped, the listing can only come from disk. The finally block
            // restarts it for the other tests sharing the host.
            _host.StopApi();
            try
            {
                // The expected 5 items are the three families and two duct types listed above.
                Assert.Equal(5, Wait(restarted.ScanAvailableFamilies(Metric, silent: true)).Count);
            }
            finally
            {
                _host.StartApi();
            }
        }

        [Fact]
        public void NewerBundleVersionIsDetectedAndUpdateDownloadsIt()
        {
            var versions = new BundleVersionService();
            var service = NewDownloadService();
            Wait(service.ScanAvailableFamilies(Metric));
            // Setting the local version to 1 makes the API's version, 2 as checked below, count as
            // newer.
            versions.SaveLocalVersionAsync(new BundleInfo { Key = "metric_english_quick_connect_galvanised", Version = 1 }).Wait();

            Assert.True(Wait(service.IsNewVersionAvailableAsync(Metric)));
            Wait(service.ScanAvailableFamilies(Metric, forceUpdate: true));
            Assert.Equal(2, Wait(versions.GetLocalVersionAsync("metric_english_quick_connect_galvanised")).Version);
            Assert.False(Wait(service.IsNewVersionAvailableAsync(Metric)));
        }

        [Fact]
        public void BundleWhoseHashDoesNotMatchIsRefusedAndTheFolderKept()
        {
            var service = NewDownloadService(new WrongHash());
            var folder = service.GetFamilyFolderPath(Stainless);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "kept.txt"), "as it was");

            // The wrong hash makes the download fail, and the existing folder keeps only its old
            // file.
            Assert.False(Wait(service.DownloadAndExtractBundleAsync(Stainless)));
            Assert.Equal(new[] { "kept.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            // With only kept.txt in the folder, the scan lists nothing.
            Assert.Empty(Wait(service.ScanAvailableFamilies(Stainless)));
            Assert.Contains(_host.Session.Dialogs, d => d.Text.Contains("could not be downloaded"));
        }

        [Fact]
        public void PlacingAFamilyLoadsItPlacesOneInstanceAndLogsIt()
        {
            var profile = new UserProfile { UserId = Guid.NewGuid() };
            var items = Wait(NewDownloadService().ScanAvailableFamilies(Metric));
            var bend = items.Select(i => i.Match(f => f, s => null)).First(f => f != null && f.FamilyDisplayName.EndsWith("Bend-90"));
            var document = _host.Session.OpenActiveDocument(TestFiles.Project(_host, "placing"));
            var (placement, addin) = _host.Session.Invoke(() =>
            {
                var addinService = new RevitAddinService();
                return (new FamilyPlacementService(new EventLogService(new ApiClient(), new AddinInfoService()), addinService), addinService);
            });

            // Placing twice loads the family once but places two instances.
            for (var i = 0; i < 2; i++)
            {
                // The outer task is the load; the inner one completes once the placement has run.
                var placing = Wait(addin.RunInsideAddinContext(() => placement.LoadFamilyAndStartPlacement(profile, Metric, bend)));
                Assert.True(placing.Wait(TimeSpan.FromSeconds(30)));
            }
            // Placement is posted to run after the add-in call returns, so the session must go
            // idle before counting.
            _host.Session.WaitUntilIdle(TimeSpan.FromSeconds(10));

            var instances = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            Assert.Equal(2, instances.Count);
            Assert.All(instances, x => Assert.Equal(bend.FamilyDisplayName, x.Symbol.Family.Name));
            Assert.True(instances[0].Symbol.IsActive);
            Assert.Single(new FilteredElementCollector(document).OfClass(typeof(Family)));
            Assert.Contains(_host.Events("family_inserted"), e => e.Contains(profile.UserId.ToString()) && e.Contains("\"Category\":\"Duct Fittings\""));
        }

        [Fact]
        public void PlacingADuctTypeCopiesItFromTheBundleProjectFirst()
        {
            var items = Wait(NewDownloadService().ScanAvailableFamilies(Metric));
            var duct = items.Select(i => i.Match(f => null, s => s)).First(s => s != null && s.Category == "Ducts");
            var document = _host.Session.OpenActiveDocument(TestFiles.Project(_host, "duct-type"));
            var placement = _host.Session.Invoke(() => new FamilyPlacementService(new EventLogService(new ApiClient(), new AddinInfoService()), new RevitAddinService()));

            // A null profile is accepted for placing a duct type.
            var placing = _host.Session.Invoke(() => placement.LoadFamilyAndStartPlacement(null, Metric, duct));
            Assert.True(placing.Wait(TimeSpan.FromSeconds(30)));
            _host.Session.WaitUntilIdle(TimeSpan.FromSeconds(10));

            var type = new FilteredElementCollector(document).WhereElementIsElementType().Single(t => t.Name == duct.FamilyDisplayName);
            Assert.Single(new FilteredElementCollector(document).Where(e => e.GetTypeId() == type.Id));
            // The bundle project opened to copy the type must not stay open.
            Assert.DoesNotContain(_host.Session.OpenDocuments, d => d.PathName == Path.GetFullPath(duct.ExternalFileLocation));
        }

        /// <summary>
        /// App's pane. App registers it with the WPF panel, which Mono cannot build, so it is
        /// registered here with an empty one, after the button is seen to fail without it.
        /// </summary>
        private DockablePane FamiliesPane()
        {
            var paneId = new DockablePaneId((Guid)AppType.GetField("FamiliesPanelId").GetValue(null));
            try
            {
                return _host.Session.Invoke(() => _host.Session.UIApplication.GetDockablePane(paneId));
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
                // This branch runs only the first time in the shared host; later calls find the
                // pane already registered.
                Assert.Equal(Result.Failed, _host.Session.RunCommand(new OpenFamiliesPanelCommand(), out _));
                _host.Session.Invoke(() => _host.Session.UIControlledApplication.RegisterDockablePane(paneId, "Belderen Families", new EmptyPane()));
                return _host.Session.Invoke(() => _host.Session.UIApplication.GetDockablePane(paneId));
            }
        }

        private static Type AppType => typeof(OpenFamiliesPanelCommand).Assembly.GetType("BeldeRen.LandaZo.Revit.Addin.App");

        [Fact]
        public void PanelButtonShowsAndHidesThePane()
        {
            var command = new OpenFamiliesPanelCommand();
            var pane = FamiliesPane();
            // Tests share one host, so the starting state varies; each run of the command must
            // flip it.
            var shown = pane.IsShown();

            Assert.Equal(Result.Succeeded, _host.Session.RunCommand(command, out _));
            Assert.Equal(!shown, pane.IsShown());
            Assert.Equal(Result.Succeeded, _host.Session.RunCommand(command, out _));
            Assert.Equal(shown, pane.IsShown());
        }

        /// <summary>
        /// The validation App starts once Revit has initialized: a registered user gets the pane
        /// shown, on the Revit thread.
        /// </summary>
        [Fact]
        public void StartupValidationShowsThePaneToARegisteredUser()
        {
            var pane = FamiliesPane();
            var saved = new UserAuthenticationService().SaveUserProfileAsync(new UserProfile { Username = "cy", Email = "cy@belderen-tests.example", Company = "C", CountryId = 1 }).Result;
            Assert.True(saved.IsValid, saved.Message);
            // Hiding first makes it observable that validation shows the pane.
            _host.Session.Invoke(pane.Hide);

            // The method is private and static, so it is found by reflection and invoked on the
            // Revit thread; it returns a Task.
            var validation = _host.Session.Invoke(() => (Task)AppType.GetMethod("ValidateUserOnStartupAsync", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));

            Assert.True(validation.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(pane.IsShown());
        }

        /// <summary>The real provider builds the WPF panel.</summary>
        private sealed class EmptyPane : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data)
            {
            }
        }

        /// <summary>The real bundle service, with the API's hash replaced by a wrong one.</summary>
        private sealed class WrongHash : IBundleDownloadService
        {
            private readonly BundleDownloadService _inner = new BundleDownloadService();

            public async Task<BundleResponse> GetBundleDownloadUrlAsync(ComboSelection selection, CancellationToken ct = default)
            {
                var response = await _inner.GetBundleDownloadUrlAsync(selection, ct);
                // This has the length of a SHA-256 hex digest; only the value differs from the
                // API's.
                response.Sha256 = new string('0', 64);
                return response;
            }

            public Task<bool> DownloadBundleAsync(string url, string target, CancellationToken ct = default) => _inner.DownloadBundleAsync(url, target, ct);
            public Task<bool> ExtractBundleAsync(string zip, string target, CancellationToken ct = default) => _inner.ExtractBundleAsync(zip, target, ct);
            public Task<bool> ValidateBundleAsync(string zip, string sha256, CancellationToken ct = default) => _inner.ValidateBundleAsync(zip, sha256, ct);
        }
    }
}
