using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces
{
    /// <summary>
    /// What the Families panel uses to load a selected family type into the host
    /// document and start placing it.
    /// </summary>
    public interface IFamilyPlacementService
    {
        /// <summary>
        /// Called before a new placement so state from an earlier one does not carry over.
        /// </summary>
        void ClearAnyPreviousPlacementState();

        Task LoadFamilyAndStartPlacement(
            UserProfile? userProfile,
            ComboSelection? selection,
            DisplayableFamilyItem displayableFamilyItem);
    }
}
