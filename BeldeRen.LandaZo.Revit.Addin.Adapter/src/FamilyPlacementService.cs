using Autodesk.Revit.DB;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    /// <summary>
    /// Loads a family or duct type into the active project and starts its placement; must be
    /// called in Revit's API context.
    /// </summary>
    public class FamilyPlacementService : IFamilyPlacementService
    {
        private readonly IEventLogService _eventLogService;
        private readonly IAddinService _addinService;

        public FamilyPlacementService(IEventLogService eventLogService, IAddinService addinService)
        {
            _eventLogService = eventLogService;
            _addinService = addinService;
        }

        /// <summary>
        /// A loaded family named as displayed or as its file.
        /// </summary>
        public static Family ResolveFamily(Document document, string displayName, string filePath)
        {
            var fileName = string.IsNullOrWhiteSpace(filePath) ? null : Path.GetFileNameWithoutExtension(filePath);
            return new FilteredElementCollector(document)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .FirstOrDefault(family => family.Name == displayName || family.Name == fileName);
        }

        public static FamilySymbol ResolveAnySymbol(Document document, Family family) =>
            family.GetFamilySymbolIds().Select(document.GetElement).OfType<FamilySymbol>().FirstOrDefault();

        public Task LoadFamilyAndStartPlacement(UserProfile? userProfile, ComboSelection? selection, DisplayableFamilyItem displayableFamilyItem)
        {
            var handler = new FamilyLoadAndPlaceHandler(_eventLogService, _addinService);
            handler.PrepareWithEventData(userProfile, selection, displayableFamilyItem);
            return handler.Execute(RevitContext.UiApplication);
        }

        /// <summary>
        /// Ends a placement still running as a user would, with Escape on Revit's main window.
        /// </summary>
        public void ClearAnyPreviousPlacementState() =>
            WindowsHelper.SendEscapeKey(RevitContext.UiApplication?.MainWindowHandle ?? IntPtr.Zero);
    }
}
