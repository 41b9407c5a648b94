/*
 * Validates the user at startup, saves the profile or loads and validates it, and exposes the
 * current profile, country id, language and unit system.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Enums;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface IUserAuthenticationService
    {
        Task<ValidationResult> ValidateUserOnStartupAsync();

        // SaveMode controls where the profile is written: the API and/or the local cache.
        Task<ValidationResult> SaveUserProfileAsync(UserProfile profile, SaveMode saveMode = SaveMode.ApiAndLocal);

        Task<UserProfile?> LoadAndValidateUserProfileAsync();

        /// <summary>
        /// The return type is nullable because there may be no current profile, so callers must
        /// check it before use.
        /// </summary>
        UserProfile? GetCurrentUserProfile();

        Task<int> GetCurrentCountryId();

        string GetCurrentLanguage();

        string GetCurrentUnitSystem();
    }
}
