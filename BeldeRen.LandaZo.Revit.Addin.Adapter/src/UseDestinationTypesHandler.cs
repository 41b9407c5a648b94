using Autodesk.Revit.DB;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter;

/// <summary>
/// Обработчик конфликта типов при копировании
/// </summary>
public class UseDestinationTypesHandler : IDuplicateTypeNamesHandler
{
    /// <summary>
    /// Событие обработки имени типа при копировании
    /// </summary>
    public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
    {
        // On a type name conflict, the types already in the destination document are kept instead
        // of the copied ones.
        return DuplicateTypeAction.UseDestinationTypes;
    }
}
