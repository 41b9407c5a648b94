using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;
using BeldeRen.LandaZo.Revit.Addin.Core.Exceptions;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using System;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Registers and validates the user against the Users API and keeps the profile locally.
    /// </summary>
    public class UserAuthenticationService : IUserAuthenticationService
    {
        private readonly IUserProfileStore _profileStore;
        private readonly IApiClient _apiClient;
        private readonly ICountryService _countryService;

        public UserAuthenticationService() : this(new UserProfileStore(), new ApiClient())
        {
        }

        public UserAuthenticationService(IUserProfileStore profileStore, IApiClient apiClient)
        {
            _profileStore = profileStore ?? throw new ArgumentNullException(nameof(profileStore));
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _countryService = new CountryService(apiClient);
        }

        /// <summary>
        /// A stored user id is checked with the API: 404 means the user is unknown there, any other
        /// failure that the API could not answer.
        /// </summary>
        public async Task<ValidationResult> ValidateUserOnStartupAsync()
        {
            var profile = _profileStore.TryLoad();
            if (profile == null || profile.UserId == Guid.Empty)
                return ValidationResult.NotRegistered();

            try
            {
                var user = await _apiClient.GetAsync<ApiUserResponse>($"Users/{profile.UserId}").ConfigureAwait(false);
                return user != null ? ValidationResult.Success() : ValidationResult.InvalidUser();
            }
            catch (ApiClientException ex) when (ex.StatusCode == 404)
            {
                return ValidationResult.InvalidUser();
            }
            catch (Exception ex)
            {
                return ValidationResult.ApiError(ex.Message);
            }
        }

        /// <summary>
        /// A profile without a user id is registered (POST), one with an id is updated (PATCH);
        /// the id the API gives is kept on the profile.
        /// </summary>
        public async Task<ValidationResult> SaveUserProfileAsync(UserProfile profile, SaveMode saveMode = SaveMode.ApiAndLocal)
        {
            try
            {
                if (saveMode != SaveMode.LocalOnly)
                {
                    var request = new ApiUserRequest
                    {
                        UserName = profile.Username,
                        Email = profile.Email,
                        Company = profile.Company,
                        Anonymous = profile.Anonymous,
                        Location = profile.Location,
                        CountryId = profile.CountryId
                    };

                    var response = profile.UserId == Guid.Empty
                        ? await _apiClient.PostAsync<ApiUserRequest, ApiUserResponse>("Users", request).ConfigureAwait(false)
                        : await _apiClient.PatchAsync<ApiUserRequest, ApiUserResponse>($"Users/{profile.UserId}", request).ConfigureAwait(false);

                    if (response != null && response.UserId != Guid.Empty)
                        profile.UserId = response.UserId;
                }

                if (saveMode != SaveMode.ApiOnly)
                    _profileStore.Save(profile);

                return ValidationResult.Success();
            }
            catch (Exception ex)
            {
                return ValidationResult.ApiError(ex.Message);
            }
        }

        public Task<UserProfile?> LoadAndValidateUserProfileAsync()
        {
            var profile = _profileStore.TryLoad();
            return Task.FromResult(profile != null && profile.UserId != Guid.Empty ? profile : null);
        }

        public UserProfile? GetCurrentUserProfile() => _profileStore.TryLoad();

        public async Task<int> GetCurrentCountryId()
        {
            var profile = _profileStore.TryLoad();
            if (profile != null && profile.CountryId > 0)
                return profile.CountryId;

            var defaultCountry = await _countryService.GetDefaultCountryAsync().ConfigureAwait(false);
            return defaultCountry?.Id ?? 0;
        }

        public string GetCurrentLanguage() => (_profileStore.TryLoad() ?? new UserProfile()).Language;

        public string GetCurrentUnitSystem() => (_profileStore.TryLoad() ?? new UserProfile()).UnitSystem;
    }
}
