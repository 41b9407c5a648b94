/*
 * Finds or creates the add-in's ribbon tab and panel, so repeated calls reuse the existing ones
 * instead of adding duplicates.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;

namespace BeldeRen.LandaZo.Revit.Addin.Helpers;

public static class RibbonCreation
{
	public static void CreateRibbonTab(UIControlledApplication application, string tabName)
	{
		try
		{
			// Any error is ignored, so a tab that already exists does not stop startup.
			application.CreateRibbonTab(tabName);
		}
		catch (Exception)
		{
			// ignored
		}
	}

	public static RibbonPanel SetRibbonPanel(string panelName, string tabName, UIControlledApplication application)
	{
		// Looks for the tab in the Autodesk.Windows ribbon by matching its Id to the tab name, and
		// throws if none matches.
		if (ComponentManager.Ribbon.Tabs.FirstOrDefault(x => x.Id == tabName) == null)
			throw new ApplicationException($"Panel {panelName} could not be created in tab {tabName}");

		return GetRibbonPanel(tabName, panelName, application);
	}

	public static RibbonPanel GetRibbonPanel(string tabName, string panelName, UIControlledApplication application)
	{
		var panels = application.GetRibbonPanels(tabName);

		// Reuses the panel whose Name equals panelName exactly; otherwise it creates a new one.
		return PanelExists(panels, panelName)
			? panels.FirstOrDefault(x => x.Name.Equals(panelName))
			: application.CreateRibbonPanel(tabName, panelName);
	}

	private static bool PanelExists(System.Collections.Generic.List<RibbonPanel> panels, string panelName)
	{
		return (panels?.Any(x => x.Name.Equals(panelName))).Value;
	}
}
