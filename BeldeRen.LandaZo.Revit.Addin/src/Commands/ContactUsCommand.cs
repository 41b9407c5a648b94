using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	[Transaction(TransactionMode.Manual)]
	public class ContactUsCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) =>
			WebPageCommand.Open((resolver, language, unitSystem, countryId) => resolver.GetContactUsUrlAsync(language, unitSystem, countryId), ref message);
	}
}
