/*
 * Stores the user profile locally; TryLoad may return null.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    public interface IUserProfileStore
    {
        UserProfile? TryLoad();

        void Save(UserProfile profile);

        bool HasValidProfile();
    }
}
