using Autodesk.Revit.UI;
using BeldeRen.LandaZo.Revit.Addin.Adapter;
using BeldeRen.LandaZo.Revit.Addin.Core.AdapterInterfaces;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace BeldeRen.LandaZo.Revit.Addin.Commands
{
	/// <summary>
	/// Opens the page the URL resolver picks for the user's language, unit system and country in
	/// the default browser.
	/// </summary>
	internal static class WebPageCommand
	{
		public static Result Open(Func<IUrlResolverService, string, string, int, Task<string>> resolve, ref string message)
		{
			string url = null;
			try
			{
				var authService = new UserAuthenticationService();
				// Runs on the thread pool so the awaits inside never wait for Revit's busy UI thread.
				url = Task.Run(async () => await resolve(new UrlResolverService(), authService.GetCurrentLanguage(), authService.GetCurrentUnitSystem(), await authService.GetCurrentCountryId()))
					.GetAwaiter().GetResult();

				Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
				return Result.Succeeded;
			}
			catch (Exception ex)
			{
				message = ex.Message;
				TaskDialog.Show("BeldeRen", "The page could not be opened.\n\n" + (url == null ? string.Empty : url + "\n\n") + ex.Message);
				return Result.Failed;
			}
		}
	}
}
