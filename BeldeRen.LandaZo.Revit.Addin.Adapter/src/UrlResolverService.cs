using System.Threading.Tasks;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Adapter service for resolving documentation URLs based on language and unit system.
    /// </summary>
    public class UrlResolverService : IUrlResolverService
    {
        private readonly ICountryService _countryService;

        /// <summary>
        /// Initializes a new instance of the UrlResolverService class.
        /// </summary>
        public UrlResolverService() : this(new CountryService(new ApiClient()))
        {
        }

        /// <summary>
        /// Initializes a new instance of the UrlResolverService class with dependency injection.
        /// </summary>
        public UrlResolverService(ICountryService countryService)
        {
            // A null service is refused at construction rather than when the first URL lookup
            // runs.
            _countryService = countryService ?? throw new System.ArgumentNullException(nameof(countryService));
        }

        /// <summary>
        /// Gets the appropriate About Us URL based on the specified language, unit system, and country.
        /// </summary>
        /// <param name="language">The language preference</param>
        /// <param name="unitSystem">The unit system preference</param>
        /// <param name="countryId">The country ID to determine country-specific URLs</param>
        /// <returns>The URL for the About Us documentation</returns>
        public async Task<string> GetAboutUsUrlAsync(string language, string unitSystem, int countryId)
        {
            // The language is normalised before the switch, which matches exact names like
            // "English".
            var normalizedLanguage = LanguageHelper.NormalizeLanguage(language);
            (bool isUK, bool isFrance) = await GetCountryFlagsAsync(countryId);
            return GetAboutUsUrlInternal(normalizedLanguage, unitSystem, isUK, isFrance);
        }

        /// <summary>
        /// Gets the appropriate Contact Us URL based on the specified language, unit system, and country.
        /// </summary>
        /// <param name="language">The language preference</param>
        /// <param name="unitSystem">The unit system preference</param>
        /// <param name="countryId">The country ID to determine country-specific URLs</param>
        /// <returns>The URL for the Contact Us documentation</returns>
        public async Task<string> GetContactUsUrlAsync(string language, string unitSystem, int countryId)
        {
            var normalizedLanguage = LanguageHelper.NormalizeLanguage(language);
            (bool isUK, bool isFrance) = await GetCountryFlagsAsync(countryId);
            return GetContactUsUrlInternal(normalizedLanguage, unitSystem, isUK, isFrance);
        }

        /// <summary>
        /// Internal method to get About Us URL with resolved parameters.
        /// </summary>
        private string GetAboutUsUrlInternal(string language, string unitSystem, bool isUK, bool isFrance)
        {
            // First check unit system - Imperial takes priority regardless of country
            if (unitSystem != null && unitSystem.Equals("imperial", System.StringComparison.OrdinalIgnoreCase))
            {
                return CoreConstantsManager.GetValue("AboutUs.Imperial");
            }

            // Then check country - country URLs are specific regional variations
            if (isUK)
            {
                return CoreConstantsManager.GetValue("AboutUs.UK");
            }

            if (isFrance)
            {
                return CoreConstantsManager.GetValue("AboutUs.France");
            }

            // Finally check language
            switch (language)
            {
                case "English":
                    return CoreConstantsManager.GetValue("AboutUs.English");
                case "Danish":
                    return CoreConstantsManager.GetValue("AboutUs.Danish");
                case "German":
                    return CoreConstantsManager.GetValue("AboutUs.German");
                case "Swedish":
                    return CoreConstantsManager.GetValue("AboutUs.Swedish");
                default:
                    // Unknown languages, including null after normalisation, fall back to English.
                    return CoreConstantsManager.GetValue("AboutUs.English"); // Default to English
            }
        }

        /// <summary>
        /// Internal method to get Contact Us URL with resolved parameters.
        /// </summary>
        private string GetContactUsUrlInternal(string language, string unitSystem, bool isUK, bool isFrance)
        {
            // First check unit system - Imperial takes priority regardless of country
            if (unitSystem != null && unitSystem.Equals("imperial", System.StringComparison.OrdinalIgnoreCase))
            {
                return CoreConstantsManager.GetValue("ContactUs.Imperial");
            }

            // Then check country - country URLs are specific regional variations
            if (isUK)
            {
                return CoreConstantsManager.GetValue("ContactUs.UK");
            }

            if (isFrance)
            {
                return CoreConstantsManager.GetValue("ContactUs.France");
            }

            // Finally check language
            switch (language)
            {
                case "English":
                    return CoreConstantsManager.GetValue("ContactUs.English");
                case "Danish":
                    return CoreConstantsManager.GetValue("ContactUs.Danish");
                case "German":
                    return CoreConstantsManager.GetValue("ContactUs.German");
                case "Swedish":
                    return CoreConstantsManager.GetValue("ContactUs.Swedish");
                default:
                    return CoreConstantsManager.GetValue("ContactUs.English"); // Default to English
            }
        }

        /// <summary>
        /// Gets country flags (isUK, isFrance) from country ID. Uses cached countries when available.
        /// </summary>
        private async Task<(bool isUK, bool isFrance)> GetCountryFlagsAsync(int countryId)
        {
            // If the country service returns null, neither country flag is set and the choice
            // falls through to language.
            var countries = await _countryService.GetCachedCountriesAsync();
            if (countries == null)
            {
                return (false, false);
            }

            // An unknown countryId gives no match, and both flags come back false.
            var country = System.Linq.Enumerable.FirstOrDefault(countries, c => c != null && c.Id == countryId);
            var name = country?.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                return (false, false);
            }

            bool isUK = name.Equals("United Kingdom", System.StringComparison.OrdinalIgnoreCase);
            // The two flags are mutually exclusive; UK is checked first.
            bool isFrance = !isUK && name.Equals("France", System.StringComparison.OrdinalIgnoreCase);
            return (isUK, isFrance);
        }
    }
}
