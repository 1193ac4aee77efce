// Part 001: the SmartRemoveAppTab command (LorreZo.SMCUI) on a stand-in menu file, through acad.exe's host class.
using System;
using System.IO;
using System.Linq;
using Xunit;

public class MenuTests
{
    const string Plugin = "SmartSMStyle.AutoCAD.dll";

    // Writes the menu file, points MENUNAME and WSCURRENT at it, types the command; returns the file's path.
    static string RemoveAppTab(string menu, DateTime? writeTime = null)
    {
        string file = HostSession.TempFile(menu, ".cuix");
        if (writeTime != null) File.SetLastWriteTimeUtc(file, writeTime.Value);
        var s = new HostSession(null, Plugin);
        s.Eval($"(setvar \"MENUNAME\" \"{Path.ChangeExtension(file, null)}\")");
        s.Eval("(setvar \"WSCURRENT\" \"Drafting & Annotation\")");
        s.Eval("SmartRemoveAppTab");
        return file;
    }

    [Fact]
    public void LorreZoTabItsReferenceAndPanelsAreRemoved()
    {
        string file = RemoveAppTab(
            "workspace Drafting & Annotation\n  tabref ID_TabHome\n  tabref ID_LorreZoAppHome\n" +
            "tab ID_TabHome\ntab ID_LorreZoAppHome\n" +
            "panel Id_LorreZoAppSetup\npanel ID_PanelDraw\npanel Id_LorreZoAppHelp\n");
        // Entries are trimmed and comment lines are dropped, so only which entries remain and
        // their order are compared.
        var entries = File.ReadAllLines(file).Select(l => l.Trim()).Where(l => !l.StartsWith("#"));
        Assert.Equal(new[] { "workspace Drafting & Annotation", "tabref ID_TabHome", "tab ID_TabHome", "panel ID_PanelDraw" }, entries);
        // AutoCAD runs a command method only when it takes no parameters
        Assert.Empty(Type.GetType("LorreZo.SMCUI, SmartSMStyle.AutoCAD").GetMethod("smRemoveAppTab").GetParameters());
    }

    [Fact]
    public void MenuWithoutLorreZoEntriesIsNotSaved()
    {
        // Comments and spacing that a save would not write back.
        string menu = "# my menu\nworkspace   Drafting & Annotation\n\ttabref ID_TabHome\n\ntab ID_TabHome\npanel ID_PanelDraw\n";
        var written = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        string file = RemoveAppTab(menu, written);
        // The text and the write time are both unchanged, so the file was not written at all, not
        // merely rewritten with the same entries.
        Assert.Equal(menu, File.ReadAllText(file));
        Assert.Equal(written, File.GetLastWriteTimeUtc(file));
    }
}
