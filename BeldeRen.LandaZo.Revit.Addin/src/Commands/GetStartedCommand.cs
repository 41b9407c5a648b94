/*
 * Runs the registration dialog behind the Get Started button and, when the user confirms, tells
 * App to switch the add-in into its registered state.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Core.Utils;
using BeldeRen.LandaZo.Revit.Addin.Forms.ViewModels;
using BeldeRen.LandaZo.Revit.Addin.Forms.Views;
using System;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	[Transaction(TransactionMode.Manual)]
	public class GetStartedCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			try
			{
				// The auth and country services share this client, which is disposed when Execute
				// returns.
				using var client = new ApiClient();
				var profileStore = new UserProfileStore();
				var authService = new UserAuthenticationService(profileStore, client);
				var regVm = new RegistrationViewModel(authService, new CountryService(client));
				var win = new GetStartedWindow(regVm);

				// ShowDialog returns bool?, and only true counts as success; false or null gives
				// Cancelled.
				var result = win.ShowDialog();

				if (result == true)
				{
					// Refresh the BeldeRen Families panel with new data
					App.OnUserRegistrationCompleted();

					// OnUserRegistrationCompleted is not awaited, so this dialog can appear before
					// the pane refresh finishes.
					TaskDialog.Show("BeldeRen", "Profile saved successfully!\n\nYour BeldeRen tools are now enabled.");
					return Result.Succeeded;
				}
				else
				{
					return Result.Cancelled;
				}
			}
			catch (Exception)
			{
				// Any exception fails the command with a fixed message, and the exception detail
				// is not shown.
				message = "Registration failed due to an unexpected error.";
				TaskDialog.Show("BeldeRen", "An unexpected error occurred during registration.\n\nPlease try again or contact support if the problem persists.");
				return Result.Failed;
			}
		}
	}
}
