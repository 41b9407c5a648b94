/*
 * Exercises registration and the stored profile against the API that the shared host runs. View
 * models are loaded through ConstructorLoading so that their constructor-started loading has
 * finished before any assertion. Profiles are built from the form fields and saved through
 * UserAuthenticationService, and each result is checked both in the local UserProfileStore and on
 * the server. Tests that stop the API restart it in a finally block so that later tests in the
 * "host" collection can still reach it. Several tests first save an empty profile so that they
 * start from an unregistered state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;
using BeldeRen.LandaZo.Revit.Addin.Core.Exceptions;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using Xunit;

namespace BeldeRen.LandaZo.Revit.Addin.Tests
{
    /// <summary>
    /// Get Started as GetStartedCommand joins it; the dialog's Save runs SaveUserProfileAsync with
    /// ApiAndLocal on the profile it builds, which is done here because the dialog is WPF.
    /// </summary>
    [Collection("host")]
    public class RegistrationTests
    {
        /// <summary>
        /// xUnit injects this fixture for the "host" collection, so every class in that collection
        /// works against the same host.
        /// </summary>
        private readonly AddinHost _host;
        private readonly UserProfileStore _store = new UserProfileStore();
        /// <summary>
        /// The services under test use this client, and the tests also use it directly to read a
        /// user's copy on the server.
        /// </summary>
        private readonly ApiClient _client = new ApiClient();

        public RegistrationTests(AddinHost host) => _host = host;

        /// <summary>
        /// Each call builds a new service over the same store and client fields.
        /// </summary>
        private UserAuthenticationService NewAuthService() => new UserAuthenticationService(_store, _client);

        /// <summary>
        /// CreateAndWaitAsync waits for the loading that the view model starts in its constructor.
        /// That loading fills the countries and, as the second load in the first test shows, the
        /// fields of the stored profile.
        /// </summary>
        private Task<RegistrationViewModel> NewLoadedViewModelAsync() =>
            ConstructorLoading.CreateAndWaitAsync(() => new RegistrationViewModel(NewAuthService(), new CountryService(_client)));

        /// <summary>
        /// Copies the form fields into the profile that the dialog's Save would build. Guid.Empty
        /// registers a new user, while the stored id updates that existing user, as the first test
        /// shows.
        /// </summary>
        private static UserProfile ProfileFrom(RegistrationViewModel vm, Guid userId) => new UserProfile
        {
            UserId = userId,
            Username = vm.Username,
            Email = vm.Email,
            Company = vm.Company,
            CountryId = vm.SelectedCountryId,
            UnitSystem = vm.UnitSystemText,
            Language = vm.LanguageText,
            Anonymous = vm.Anonymous
        };

        [Fact]
        public async Task NewUserRegistersThenUpdatesTheStoredProfile()
        {
            // Resetting to an empty profile makes the form open with its defaults instead of an
            // earlier user's values.
            _store.Save(new UserProfile());
            var vm = await NewLoadedViewModelAsync();

            // The default country is the one named United Kingdom, which gives Metric and English.
            // Choosing country id 6 switches the unit system to Imperial and leaves the language
            // as English.
            Assert.Equal(6, vm.Countries.Count);
            Assert.Equal(("United Kingdom", "Metric", "English"), (vm.Countries.Single(c => c.Id == vm.SelectedCountryId).Name, vm.UnitSystemText, vm.LanguageText));
            vm.Username = "ann";
            vm.Email = "ann@belderen-tests.example";
            vm.Company = "Ducts Ltd";
            vm.SelectedCountryId = 6;
            Assert.Equal(("Imperial", "English"), (vm.UnitSystemText, vm.LanguageText));
            // Even with every field filled, the form stays invalid until the privacy policy is
            // accepted. After that, a malformed email alone disables Save.
            Assert.False(vm.IsFormValid);
            vm.AcceptPrivacyPolicy = true;
            Assert.True(vm.IsFormValid);
            vm.Email = "not an email";
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.Email = "ann@belderen-tests.example";

            // With Guid.Empty and ApiAndLocal, the user is created on the server and the id it
            // gets is written to the store, so the stored id is no longer empty.
            var saved = await NewAuthService().SaveUserProfileAsync(ProfileFrom(vm, Guid.Empty), SaveMode.ApiAndLocal);
            Assert.True(saved.IsValid);
            var stored = _store.TryLoad();
            Assert.NotEqual(Guid.Empty, stored.UserId);
            // Startup validation now passes because the stored id exists on the server.
            Assert.True((await NewAuthService().ValidateUserOnStartupAsync()).IsValid);

            var again = await NewLoadedViewModelAsync();
            Assert.Equal(("ann", 6, "Imperial"), (again.Username, again.SelectedCountryId, again.UnitSystemText));
            again.Company = "Ducts Group";
            // Saving with the stored id updates the same user: the server shows the new company,
            // and the local id stays unchanged.
            Assert.True((await NewAuthService().SaveUserProfileAsync(ProfileFrom(again, stored.UserId), SaveMode.ApiAndLocal)).IsValid);

            // Reads the server's copy directly, which confirms the change reached the API and not
            // only the local store.
            var onServer = await _client.GetAsync<ApiUserResponse>($"Users/{stored.UserId}");
            Assert.Equal(("Ducts Group", "Imperial"), (onServer.Company, onServer.UnitSystem));
            Assert.Equal(stored.UserId, _store.TryLoad().UserId);
        }

        [Fact]
        public async Task TakenEmailGivesTheApiMessageAndStoresNothing()
        {
            var first = new UserProfile { Username = "bo", Email = "bo@belderen-tests.example", Company = "A", CountryId = 1 };
            // ApiOnly registers the first user without touching the store, and the store is then
            // reset so that any later local write would show.
            Assert.True((await NewAuthService().SaveUserProfileAsync(first, SaveMode.ApiOnly)).IsValid);
            _store.Save(new UserProfile());

            // This email differs from the first only in letter case, yet the save below is
            // rejected as a duplicate.
            var second = new UserProfile { Username = "bo2", Email = "BO@belderen-tests.example", Company = "B", CountryId = 1 };
            var result = await NewAuthService().SaveUserProfileAsync(second, SaveMode.ApiAndLocal);

            // The conflict comes back as ApiUnreachable carrying the API's own message. The store
            // still holds the empty profile, so a failed API save writes nothing locally.
            Assert.Equal((false, ValidationErrorType.ApiUnreachable, "Resource already exists"), (result.IsValid, result.ErrorType, result.Message));
            Assert.Equal(Guid.Empty, _store.TryLoad().UserId);
        }

        [Fact]
        public async Task StartupValidationTellsUnregisteredUnknownAndUnreachable()
        {
            _store.Save(new UserProfile());
            Assert.Equal(ValidationErrorType.NotRegistered, (await NewAuthService().ValidateUserOnStartupAsync()).ErrorType);

            // An id the server does not know gives InvalidUser, which is kept apart from
            // NotRegistered for an empty id.
            _store.Save(new UserProfile { UserId = Guid.NewGuid() });
            Assert.Equal(ValidationErrorType.InvalidUser, (await NewAuthService().ValidateUserOnStartupAsync()).ErrorType);

            // Stopping the API turns the same check into ApiUnreachable with a non-empty message.
            _host.StopApi();
            try
            {
                var down = await NewAuthService().ValidateUserOnStartupAsync();
                Assert.Equal(ValidationErrorType.ApiUnreachable, down.ErrorType);
                Assert.False(string.IsNullOrEmpty(down.Message));
            }
            finally
            {
                _host.StartApi();
            }
        }

        [Fact]
        public async Task FormLoadedWhileTheApiIsDownOpensWithNoCountry()
        {
            _host.StopApi();
            try
            {
                // Loading the form with the API down does not throw, and it opens with no country
                // selected, which is id 0.
                var vm = await NewLoadedViewModelAsync();
                Assert.Equal(0, vm.SelectedCountryId);
            }
            finally
            {
                _host.StartApi();
            }
        }

        [Fact]
        public async Task DownloadFromAnotherHostGoesWithoutTheApiKey()
        {
            // Binding to port 0 makes the OS pick a free loopback port. The port is released again
            // so HttpListener can serve on it as a host other than the API.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                var target = Path.Combine(_host.Root, "elsewhere.zip");
                // The download is started but not awaited, so the listener can accept its request
                // and capture its headers before replying with three bytes.
                var download = _client.DownloadFileAsync($"http://127.0.0.1:{port}/elsewhere.zip", target);
                var context = await listener.GetContextAsync();
                var key = context.Request.Headers["x-api-key"];
                context.Response.ContentLength64 = 3;
                context.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                context.Response.Close();

                // The file arrives intact and the request carried no x-api-key header, so a full
                // URL on another host is fetched without the key.
                Assert.True(await download);
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(target));
                Assert.Null(key);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public async Task ApiErrorsAreMappedToMessages()
        {
            // A 404 and a 400 from the API surface as ApiClientException carrying the status code
            // and a fixed message. A download that finds nothing returns false instead of
            // throwing.
            var notFound = await Assert.ThrowsAsync<ApiClientException>(() => _client.GetAsync<object>("No/Such/Route"));
            Assert.Equal((404, "Resource not found"), (notFound.StatusCode, notFound.Message));
            var invalid = await Assert.ThrowsAsync<ApiClientException>(() => _client.PostAsync<ApiUserRequest, ApiUserResponse>("/Users", new ApiUserRequest { Email = "x@y.z" }));
            Assert.Equal((400, "Invalid request data provided"), (invalid.StatusCode, invalid.Message));
            Assert.False(await _client.DownloadFileAsync("Downloads/bundles/none.zip", System.IO.Path.Combine(_host.Root, "none.zip")));
        }

        [Fact]
        public async Task CountriesAreCachedUntilCleared()
        {
            // Later calls return the same list instance until ClearCache runs, after which a new
            // list is fetched. The default country is the United Kingdom entry.
            var countries = new CountryService(_client);
            var first = await countries.GetCachedCountriesAsync();
            Assert.True(countries.AreCountriesLoaded());
            Assert.Same(first, await countries.GetCachedCountriesAsync());
            Assert.Equal("United Kingdom", (await countries.GetDefaultCountryAsync()).Name);
            countries.ClearCache();
            Assert.False(countries.AreCountriesLoaded());
            Assert.NotSame(first, await countries.GetCachedCountriesAsync());
        }
    }
}
