/*
 * Turns the outcome of the modal BOM report dialog into a Revit Result. The command never calls
 * the report service itself; it only hands the service to the view model. A dialog that does not
 * return true counts as a cancel, unless the view model holds an ErrorMessage, which then becomes
 * message and is shown. On success an event for the document is queued before the saved path is
 * shown. Any exception ends in Failed with its text shown.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	/// <summary>
	/// Manual transaction mode: the report service opens its own transaction for the schedules.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class OpenBomReportCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				var document = commandData.Application.ActiveUIDocument?.Document;
				var viewModel = new BomReportViewModel(new BomReportService(), document);
				var window = new BomReportWindow(viewModel);

				if (window.ShowDialog() != true)
				{
					if (string.IsNullOrEmpty(viewModel.ErrorMessage))
						return Result.Cancelled;

					message = viewModel.ErrorMessage;
					TaskDialog.Show("BOM Report", viewModel.ErrorMessage);
					return Result.Failed;
				}

				var documentInfo = new DocumentInfo(document.Title, document.PathName, document.Application.VersionNumber, document.ProjectInformation?.Number);
				App.GetEventLogService().EnqueueBomEvent(new UserProfileStore().TryLoad(), documentInfo);

				TaskDialog.Show("BOM Report", "The BOM report was saved to:\n" + viewModel.FullPath);
				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				message = ex.Message;
				TaskDialog.Show("BOM Report", "The BOM report could not be created.\n\n" + ex.Message);
				return Result.Failed;
			}
		}
	}
}
