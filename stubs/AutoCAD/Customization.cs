// Stand-in for AutoCAD's Autodesk.AutoCAD.Customization namespace and Application.ReloadAllMenus, written from
// their callers (001_C/src/SMCUI.cs), not from Autodesk's API: only the members SMCUI calls. A menu file here is
// the plain-text stand-in menu file described in stubs/README.md ("The stand-in menu file"), not a .cuix package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.Customization
{
	public class CustomizationSection
	{
		readonly string fileName;
		string savedText; // the file's content in Text() form as read or last saved

		public MenuGroup MenuGroup { get; } = new MenuGroup();
		public WorkspaceCollection Workspaces { get; } = new WorkspaceCollection();
		public bool IsModified => Text() != savedText; // changed since read or saved

		// Reads the menu file; a line is `workspace NAME`, `tabref TABID` (in the workspace above it), `tab ELEMENTID`
		// or `panel ELEMENTID`; blank lines and lines starting with # are skipped.
		public CustomizationSection(string fileName)
		{
			this.fileName = fileName;
			var lines = File.ReadAllLines(fileName);
			var ribbon = MenuGroup.RibbonRoot;
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				var words = line.Split(new[] { ' ', '\t' }, 2);
				string key = words[0], value = words.Length > 1 ? words[1].Trim() : "";
				if (value.Length == 0)
					throw new FormatException($"{fileName}({i + 1}): '{key}' has no name or element id");
				switch (key)
				{
					case "workspace": Workspaces.Add(new Workspace(value)); break;
					case "tabref":
						if (Workspaces.Count == 0) throw new FormatException($"{fileName}({i + 1}): tabref before any workspace");
						Workspaces.Last().WorkspaceRibbonRoot.WorkspaceTabs.Add(new WSRibbonTabSourceReference(value));
						break;
					case "tab": ribbon.RibbonTabSources.Add(new RibbonTabSource(value)); break;
					case "panel": ribbon.RibbonPanelSources.Add(new RibbonPanelSource(value)); break;
					default: throw new FormatException($"{fileName}({i + 1}): unknown line '{key}'");
				}
			}
			savedText = Text();
		}

		// Writes the menu file back in the format the constructor reads.
		public void Save()
		{
			savedText = Text();
			File.WriteAllText(fileName, savedText);
		}

		string Text()
		{
			var lines = new List<string> { "# stand-in menu file (see stubs/README.md)" };
			foreach (var ws in Workspaces)
			{
				lines.Add("workspace " + ws.Name);
				lines.AddRange(ws.WorkspaceRibbonRoot.WorkspaceTabs.Select(t => "  tabref " + t.TabId));
			}
			lines.AddRange(MenuGroup.RibbonRoot.RibbonTabSources.Select(t => "tab " + t.ElementID));
			lines.AddRange(MenuGroup.RibbonRoot.RibbonPanelSources.Select(p => "panel " + p.ElementID));
			return string.Join(Environment.NewLine, lines) + Environment.NewLine;
		}
	}

	public class MenuItemCollection<T> : IEnumerable<T>
	{
		readonly List<T> items = new List<T>();

		internal int Count => items.Count;
		internal void Add(T item) => items.Add(item);
		public bool Remove(T item) => items.Remove(item);

		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class MenuGroup
	{
		public RibbonRoot RibbonRoot { get; } = new RibbonRoot();
	}

	public class WorkspaceCollection : MenuItemCollection<Workspace>
	{
		public Workspace this[int index] => this.ElementAt(index);

		// Workspace names compare without regard to case; -1 when there is none of that name.
		public int IndexOfWorkspaceName(string name)
		{
			int i = 0;
			foreach (var ws in this)
			{
				if (string.Equals(ws.Name, name, StringComparison.OrdinalIgnoreCase)) return i;
				i++;
			}
			return -1;
		}
	}

	public class Workspace
	{
		public string Name { get; }
		public WSRibbonRoot WorkspaceRibbonRoot { get; } = new WSRibbonRoot();

		internal Workspace(string name) { Name = name; }
	}

	public class WSRibbonRoot
	{
		public WorkspaceRibbonTabCollection WorkspaceTabs { get; } = new WorkspaceRibbonTabCollection();
	}

	public class WorkspaceRibbonTabCollection : MenuItemCollection<WSRibbonTabSourceReference> { }

	public class WSRibbonTabSourceReference
	{
		public string TabId { get; }
		internal WSRibbonTabSourceReference(string tabId) { TabId = tabId; }
	}

	public class RibbonRoot
	{
		public RibbonTabSourceCollection RibbonTabSources { get; } = new RibbonTabSourceCollection();
		public RibbonPanelSourceCollection RibbonPanelSources { get; } = new RibbonPanelSourceCollection();

		// The tab whose element id is tabId, else null.
		public RibbonTabSource FindTab(string tabId) => RibbonTabSources.FirstOrDefault(t => t.ElementID == tabId);

		public bool RemovePanel(RibbonPanelSource panel) => RibbonPanelSources.Remove(panel);
	}

	public class RibbonTabSourceCollection : MenuItemCollection<RibbonTabSource> { }
	public class RibbonPanelSourceCollection : MenuItemCollection<RibbonPanelSource> { }

	public class RibbonTabSource
	{
		public string ElementID { get; }
		internal RibbonTabSource(string elementId) { ElementID = elementId; }
	}

	public class RibbonPanelSource
	{
		public string ElementID { get; }
		internal RibbonPanelSource(string elementId) { ElementID = elementId; }
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	public static partial class Application
	{
		// The menu file MENUNAME + ".cuix" as last loaded.
		internal static Customization.CustomizationSection Menus;

		public static void ReloadAllMenus()
		{
			Menus = new Customization.CustomizationSection(GetSystemVariable("MENUNAME") + ".cuix");
		}
	}
}
