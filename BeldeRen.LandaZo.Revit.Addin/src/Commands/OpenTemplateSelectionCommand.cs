using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using BeldeRen.LandaZo.Revit.Addin.Core.Models;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using System;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	/// <summary>
	/// Creates a new project from a BeldeRen template chosen for the user's language and unit system.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class OpenTemplateSelectionCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				var authService = new UserAuthenticationService();
				var templateService = new TemplateService(new ApiClient());
				var viewModel = new TemplateSelectionViewModel(templateService, commandData.Application, authService.GetCurrentLanguage(), authService.GetCurrentUnitSystem());
				var window = new TemplateSelectionWindow(viewModel);

				if (window.ShowDialog() != true)
					return Result.Cancelled;

				var result = CreateProjectFromTemplate(commandData.Application, templateService, viewModel.SelectedTemplate.Key, viewModel.FullPath, authService.GetCurrentUserProfile());
				TaskDialog.Show("BeldeRen", result.Message);
				if (!result.Success)
					message = result.Message;
				return result.Success ? Result.Succeeded : Result.Failed;
			}
			catch (Exception ex)
			{
				message = ex.Message;
				TaskDialog.Show("BeldeRen", "The project could not be created from the template.\n\n" + ex.Message);
				return Result.Failed;
			}
		}

		/// <summary>
		/// The work after the dialog: the template file for this Revit version becomes a new project
		/// saved at fullPath, which is then opened as the active document.
		/// </summary>
		public static TemplateCreationResult CreateProjectFromTemplate(UIApplication uiApplication, ITemplateService templateService, string templateKey, string fullPath, UserProfile userProfile)
		{
			try
			{
				var application = uiApplication.Application;
				var revitVersion = RevitVersionHelper.GetRevitVersion(application.VersionNumber);

				// Runs on the thread pool so the awaits inside never wait for Revit's busy UI thread.
				var templatePath = Task.Run(() => templateService.DownloadAndPrepareTemplateAsync(templateKey, revitVersion)).GetAwaiter().GetResult();

				var newDocument = application.NewProjectDocument(templatePath);
				newDocument.SaveAs(fullPath);
				newDocument.Close(false);

				var document = uiApplication.OpenAndActivateDocument(fullPath).Document;
				var documentInfo = new DocumentInfo(document.Title, document.PathName, document.Application.VersionNumber, document.ProjectInformation?.Number);
				App.GetEventLogService().EnqueueTemplateEvent(userProfile, templateKey, documentInfo);

				return new TemplateCreationResult
				{
					Success = true,
					DocumentOpened = true,
					FilePath = fullPath,
					Message = $"The project was created from the template {templateKey}:\n{fullPath}"
				};
			}
			catch (Exception ex)
			{
				return new TemplateCreationResult
				{
					Success = false,
					FilePath = fullPath,
					Message = "The project could not be created from the template.\n\n" + (ex.InnerException?.Message ?? ex.Message)
				};
			}
		}
	}
}
