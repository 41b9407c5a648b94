/*
 * Reads the active view from the command data captured at construction and returns the view's id
 * and name as an ElementModel.
 */
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;

namespace BeldeRen.LandaZo.Revit.Addin.Adapter
{
    public class SampleService : ISampleService
    {
        private readonly ExternalCommandData _commandData;

        public SampleService(ExternalCommandData commandData)
        {
            _commandData = commandData;
        }

        public ElementModel GetCurrentView()
        {
            // This requires an open document, because ActiveUIDocument is null when no document is
            // open.
            var curView = _commandData.Application.ActiveUIDocument.Document.ActiveView;

            return new ElementModel
            {
                ElementId = new ElementIdModel
                {
                    Id = curView.Id.ToString(),
                    IntegerValue = curView.Id.IntegerValue
                },

                Name = curView.Name
            };
        }
    }
}
