/*
 * Exposes the name of the current view, read from ISampleService on every get; it never raises a
 * change notification.
 */
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;

namespace BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels
{
    public class SampleWindowViewModel : ViewModelBase
    {
        private readonly ISampleService _sampleService;

        public SampleWindowViewModel(ISampleService sampleService)
        {
            _sampleService = sampleService;
        }

        public string CurrentViewName => _sampleService.GetCurrentView().Name;
    }
}
