using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	[Transaction(TransactionMode.Manual)]
	public class AboutUsCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) =>
			WebPageCommand.Open((resolver, language, unitSystem, countryId) => resolver.GetAboutUsUrlAsync(language, unitSystem, countryId), ref message);
	}
}
