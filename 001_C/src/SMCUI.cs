/*
 * Removes the add-in's ribbon tab and its setup and help panels from the main customization file.
 * The command opens the .cuix named by MENUNAME, detaches the tab from the current workspace,
 * deletes the tab source, and deletes each panel found by getRibbonPanel. It then saves and
 * reloads menus. Any exception is swallowed, so a failure leaves no message.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;

namespace LorreZo
{
	class SMCUI
	{
		/// <summary>
		/// Returns the first panel whose ElementID matches exactly (case-sensitive), or null when
		/// none does; callers check for null before removing.
		/// </summary>
		private static RibbonPanelSource getRibbonPanel(RibbonRoot ribbonRoot, string panelName)
		{
			RibbonPanelSourceCollection rpsC = ribbonRoot.RibbonPanelSources;
			RibbonPanelSource rps = null;
			foreach (RibbonPanelSource panel in rpsC)
			{
				if (panel.ElementID == panelName)
				{
					rps = panel;
					break;
				}
			}
			return rps;
		}
		[Autodesk.AutoCAD.Runtime.CommandMethod("LorreZoCommands", "SmartRemoveAppTab", null,
		Autodesk.AutoCAD.Runtime.CommandFlags.Modal, null, "LorreZo21.chm", "RemoveAppTab")]
		public static void smRemoveAppTab()
		{
			try
			{
				string workingSpaceName = (string)Application.GetSystemVariable("WSCURRENT");
				string menufile = (string)Application.GetSystemVariable("MENUNAME");
				// MENUNAME has no extension, so .cuix is appended before the file is opened.
				menufile = menufile + ".cuix";
				CustomizationSection cs = new CustomizationSection(menufile);
				RibbonRoot rr = cs.MenuGroup.RibbonRoot;
				WSRibbonTabSourceReference tabRef = null;
				int stdProfileIndex = cs.Workspaces.IndexOfWorkspaceName(workingSpaceName);
				WSRibbonRoot wrr = cs.Workspaces[stdProfileIndex].WorkspaceRibbonRoot;
				WorkspaceRibbonTabCollection tabs = wrr.WorkspaceTabs;
				RibbonTabSource rs;
				RibbonPanelSource rps;
				foreach (WSRibbonTabSourceReference tabr in tabs)
				{
					if (tabr.TabId == "ID_LorreZoAppHome")
					{
						tabRef = tabr;
						break;
					}
				}
				// The removal waits until after the loop because changing the collection while
				// enumerating it would throw.
				if (tabRef != null)
				{
					tabs.Remove(tabRef);
				}
				//remove home tab, if it exists
				rs = rr.FindTab("ID_LorreZoAppHome");
				if (rs != null)
				{
					rr.RibbonTabSources.Remove(rs);
				}
				//remove setup panel, if it exists
				rps = getRibbonPanel(rr, "Id_LorreZoAppSetup");
				if (rps != null)
				{
					rr.RemovePanel(rps);
				}
				//remove help panel, if it exists
				rps = getRibbonPanel(rr, "Id_LorreZoAppHelp");
				if (rps != null)
				{
					rr.RemovePanel(rps);
				}

				// Saving and reloading happen only when something was removed, so a second run
				// does nothing.
				if (cs.IsModified)
				{
					cs.Save();
					Application.ReloadAllMenus();

				}
			}
			catch
			{

			}
		}
	}
}
