using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using Newtonsoft.Json;
using System;
using System.IO;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Keeps the user profile as JSON in the user's application-data folder (BeldeRen subfolder).
    /// </summary>
    public class UserProfileStore : IUserProfileStore
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeldeRen", "UserProfile.json");

        /// <summary>
        /// A missing or unreadable file gives null.
        /// </summary>
        public UserProfile? TryLoad()
        {
            try
            {
                return File.Exists(FilePath) ? JsonConvert.DeserializeObject<UserProfile>(File.ReadAllText(FilePath)) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Save(UserProfile profile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(profile, Formatting.Indented));
        }

        /// <summary>
        /// Valid means stored and holding the user id the API gave.
        /// </summary>
        public bool HasValidProfile()
        {
            var profile = TryLoad();
            return profile != null && profile.UserId != Guid.Empty;
        }
    }
}
