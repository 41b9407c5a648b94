using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	/// <summary>
	/// Shows the Families pane when it is hidden and hides it when it is shown.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class OpenFamiliesPanelCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				new FamiliesPanelService(commandData.Application, new BundleVersionService()).Toggle(App.FamiliesPanelId);
				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				message = ex.Message;
				return Result.Failed;
			}
		}
	}
}
