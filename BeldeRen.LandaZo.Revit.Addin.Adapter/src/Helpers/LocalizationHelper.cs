using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace BeldeRen.LandaZo.Revit.Addin.Helpers
{
    /// <summary>
    /// Helper class for localization and language management.
    /// Provides culture setting and string localization capabilities.
    /// </summary>
    public static class LocalizationHelper
    {
        /// <summary>
        /// Resolved once in the static constructor against the Forms assembly, so every lookup goes
        /// to that assembly's Strings resources and follows whatever CurrentUICulture is at call
        /// time.
        /// </summary>
        private static readonly ResourceManager _resourceManager;
        private static readonly Assembly _formsAssembly;
        private const string FormsAssemblyName = "BeldeRen.LandaZo.Revit.Addin.Forms";
        private const string ResourceBaseName = "BeldeRen.LandaZo.Revit.Addin.Forms.Resources.Strings";

        static LocalizationHelper()
        {
            // Reuses the Forms assembly if it is already loaded and only loads it by name
            // otherwise; if the load fails, the type initializer throws and every later use of
            // this class fails too.
            _formsAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == FormsAssemblyName)
                ?? Assembly.Load(FormsAssemblyName);

            // ResourceManager created with the Forms assembly.
            _resourceManager = new ResourceManager(ResourceBaseName, _formsAssembly);
        }

        /// <summary>
        /// Get a localized string for the given key.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            try
            {
                var culture = CultureInfo.CurrentUICulture;
                var value = _resourceManager.GetString(key, culture);
                // A missing or empty translation falls back to the key itself, so callers always
                // get a non-empty string when they pass a non-empty key.
                return string.IsNullOrEmpty(value) ? key : value;
            }
            catch
            {
                // Any lookup failure also yields the key, so a broken resource setup shows keys in
                // the UI rather than throwing.
                return key;
            }
        }

        /// <summary>
        /// Set culture based on user profile language.
        /// </summary>
        public static void SetCultureFromUserProfile(UserProfile? profile)
        {
            // A null profile and a null or empty Language both fall back to English.
            if (string.IsNullOrEmpty(profile?.Language))
            {
                SetCulture("English");
                return;
            }
            SetCulture(profile.Language);
        }

        /// <summary>
        /// Set current culture based on language code.
        /// </summary>
        public static void SetCulture(string languageCode)
        {
            var culture = LanguageHelper.GetCultureFromLanguage(languageCode);
            // Both cultures are set: CurrentCulture drives number and date formatting,
            // CurrentUICulture drives which resources are picked.
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            // Runs after the culture is set so the Forms resources re-resolve against the new UI
            // culture.
            TryPropagateCultureToFormsResources(culture);
        }

        // Best-effort propagation for the Forms assembly's typed Properties.Resources
        // helper. Reset the inner resourceMan field so the next access re-resolves
        // against the new CurrentUICulture.
        private static void TryPropagateCultureToFormsResources(CultureInfo culture)
        {
            try
            {
                var resType = _formsAssembly.GetType(
                    "BeldeRen.LandaZo.Revit.Addin.Forms.Properties.Resources");
                if (resType == null) return;

                var cultureProp = resType.GetProperty("Culture",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // Sets the Culture property first so typed resource lookups use it, then clears
                // the cached field below so the next access builds a fresh manager.
                cultureProp?.SetValue(null, culture, null);

                var resManField = resType.GetField("resourceMan",
                    BindingFlags.Static | BindingFlags.NonPublic);
                resManField?.SetValue(null, null);
            }
            catch
            {
                // ignore — best-effort
            }
        }
    }
}
