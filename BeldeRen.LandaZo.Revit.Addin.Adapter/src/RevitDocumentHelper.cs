/*
 * Opens Revit model files in the background through Application.OpenDocumentFile, with a choice of
 * detach option and workset loading. The string overload converts the path to a ModelPath and
 * delegates to the other overload, so both build their options the same way.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter;
/// <summary>
/// Класс со статическими методами для работы с объектом Revit <see cref="Document"/>
/// </summary>
public static class RevitDocumentHelper
{
    /// <summary>
    /// Открыть документ в фоне
    /// </summary>
    public static Document OpenInBackground(Application application, string userVisiblePath, bool closeAllWorksets = true, DetachFromCentralOption detachOption = DetachFromCentralOption.DoNotDetach)
    {
        // ConvertUserVisiblePathToModelPath handles both local and server-style path strings, and
        // the shared overload below then applies the options.
        ModelPath modelPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(userVisiblePath);
        return OpenInBackground(application, modelPath, closeAllWorksets, detachOption);
    }

    /// <summary>
    /// Открыть документ в фоне
    /// </summary>
    public static Document OpenInBackground(Application application, ModelPath modelPath, bool closeAllWorksets = true, DetachFromCentralOption detachOption = DetachFromCentralOption.DoNotDetach)
    {
        OpenOptions openOptions = new OpenOptions()
        {
            DetachFromCentralOption = detachOption
        };
        // By default every workset is closed on open; passing false keeps the default workset
        // configuration of OpenOptions.
        if (closeAllWorksets)
        {
            WorksetConfiguration worksetConfiguration = new WorksetConfiguration(WorksetConfigurationOption.CloseAllWorksets);
            openOptions.SetOpenWorksetsConfiguration(worksetConfiguration);
        }
        return application.OpenDocumentFile(modelPath, openOptions);
    }
}
